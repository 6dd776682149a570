/*
 * Chooses the reporting implementation for a requested interface by comparing the interface's full
 * type name with fixed strings, so the text, XML, Excel and PDF exports each answer both the
 * Platform and the Reader interface of the same name.
 */
using System;
using Brimerel.MIP.Platform.Reporting;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.Reporting
{
    public class ReportingProviderCreator : Platform.Reporting.ReportingProviderCreator
    {
        public override T Create<T>()
        {
            switch (typeof(T).ToString())
            {
                case "Brimerel.MIP.Platform.Domain.ITxtProvider":
                case "Brimerel.MIP.Reader.Domain.ITxtProvider":
                    // The result comes from an as cast, so T receives null if the created object
                    // does not implement the requested interface.
                    return new TxtExport() as T;
                case "Brimerel.MIP.Platform.Domain.IXmlProvider":
                case "Brimerel.MIP.Reader.Domain.IXmlProvider":
                    return new XmlExport() as T;
                case "Brimerel.MIP.Platform.Domain.IExcelProvider":
                case "Brimerel.MIP.Reader.Domain.IExcelProvider":
                    return new ExcelExport() as T;
                case "Brimerel.MIP.Platform.Domain.IPdfProvider":
                case "Brimerel.MIP.Reader.Domain.IPdfProvider":
                    return new PdfExport() as T;
                case "Brimerel.MIP.Reader.Domain.IExcelVerificationProvider":
                    return new ExcelVerification() as T;
            }

            throw new NotSupportedException("Reporting type is not supported");
        }
    }
}
