// Stand-in for automation of the Excel program (NetOffice.ExcelApi), written for this project:
// the file formats the project saves to.
namespace NetOffice.ExcelApi.Enums
{
    public enum XlFileFormat
    {
        /// <summary>
        /// Tab-separated text of the active sheet, in the platform's text encoding.
        /// </summary>
        xlCurrentPlatformText = -4158
    }
}
