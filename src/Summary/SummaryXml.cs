/*
 * Turns a SummaryResponse into an XML results summary through an XmlWriter that the caller
 * supplies. ExtractResultsSummary opens a ResultsSummary root and calls WriteReplicates, then
 * WriteMisc. WriteReplicates writes one section per replicate step, nesting Plate, Well, Sample
 * and Result elements built from each row's column cells. WriteMisc writes curve-fit and parameter
 * items under a single wrapper. Both helpers read the summary held in the one field set by the
 * constructor, and both follow the writer's rule that an element's attributes come before any of
 * its children. A cell's column is found by comparing its key with the name of a ColumnType value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.Reader.Reporting.Results;
using Brimerel.MIP.Platform.Domain.Resources;

namespace Brimerel.MIP.Reader.Reporting.Summary
{
    using Session = Brimerel.MIP.Platform.Domain.Session;

    internal class SummaryXml : ResultBase
    {
        /// <summary>
        /// Every writer method reads this summary; it is assigned once in the constructor and is
        /// not reassigned anywhere in this class.
        /// </summary>
        private SummaryResponse _summaryResponse;

        public SummaryXml(Session session, SummaryResponse summaryModel)
            : base(null, true, 15)
        {
            _summaryResponse = summaryModel;
        }

        /// <summary>
        /// The writer must be at a point where an element may start. Because ResultsSummary is
        /// opened and closed here, everything the two helpers write lands inside it, with
        /// replicates first and miscellaneous items after.
        /// </summary>
        public void ExtractResultsSummary(XmlWriter writer)
        {
            writer.WriteStartElement("ResultsSummary");

            WriteReplicates(writer);
            WriteMisc(writer);
            writer.WriteEndElement();
        }

        private void WriteReplicates(XmlWriter writer)
        {
            foreach (var stepSummary in _summaryResponse.Replicates)
            {
                // Each replicate step becomes its own element, named after the step with spaces
                // turned into underscores, so "Group Averages" yields Group_Averages; a null or
                // empty name falls back to Replicates.
                writer.WriteStartElement(string.IsNullOrEmpty(stepSummary.Name) ? "Replicates" : stepSummary.Name.Replace(" ","_"));

                //Find Unique Plate IDs
                var plates = new List<string>();
                // The query is lazy, so the Contains check runs against the list as the loop body
                // grows it. Plate IDs P1, P2, P1 across three rows give [P1, P2] in first-seen
                // order, which fixes the order of the Plate elements. The cast requires PlateId
                // cells to hold string display data.
                foreach (var plateCell in
                    stepSummary.Rows.SelectMany(row => row, (row, pair) => new { row, pair })
                        .Where(d => d.pair.Key.Equals(ColumnType.PlateId.ToString()))
                        .Where(d => !plates.Contains((string)d.pair.Value.DisplayData))
                        .Select(d => d.pair))
                {
                    plates.Add(plateCell.Value.DisplayData.ToString());
                }

                // One Plate element is written per distinct ID. Each row whose PlateId cell equals
                // that ID is copied into a dictionary keyed by column name, which requires column
                // keys to be unique within a row. The list of rows is built before any of it is
                // written.
                foreach (var plate in plates)
                {
                    writer.WriteStartElement("Plate");
                    writer.WriteAttributeString("name", plate);

                    //Find Plate Rows for each Plate
                    foreach (
                        var r in
                            stepSummary.Rows.SelectMany(row => row, (row, pair) => new { row, pair })
                                .Where(d => d.pair.Key.Equals(ColumnType.PlateId.ToString()))
                                .Where(d => d.pair.Value.DisplayData.Equals(plate))
                                .Select(d => d.row.ToDictionary(x => x.Key, x => x.Value)).ToList())
                    {
                        // Each matching row becomes a Well. Its address comes from the
                        // WellPosition cell and must be written now, before the Sample child
                        // opens, because the writer accepts no more attributes on Well after that.
                        writer.WriteStartElement("Well");
                        foreach (var well in r.Where(pair => pair.Key.Equals(ColumnType.WellPosition.ToString())))
                        {
                            writer.WriteAttributeString("address", well.Value.DisplayData.ToString());
                        }
                        foreach (
                            var sample in
                            r.Where(pair => pair.Key.Equals(ColumnType.WellType.ToString())))
                        {
                            // The Sample element stays open for the rest of the row, so the group
                            // attribute and the Result children below belong to it. The two closes
                            // after the Result loop rely on each row having exactly one WellType
                            // cell.
                            writer.WriteStartElement("Sample");
                            writer.WriteAttributeString("name", sample.Value.DisplayData.ToString());
                        }
                        foreach (var column in r)
                        {
                            // The group is written before any Result child because Sample can take
                            // attributes only while it has no content.
                            if (column.Key.Equals(ColumnType.Group.ToString()))
                            {
                                writer.WriteAttributeString("group", column.Value.DisplayData.ToString());
                            }
                        }
                        // The four structural columns already used for plate, well, sample and
                        // group are skipped; every remaining cell becomes one Result.
                        foreach (var pair in r)
                        {
                            if (pair.Key.Equals(ColumnType.Group.ToString()))
                                continue;
                            if (pair.Key.Equals(ColumnType.WellType.ToString()))
                                continue;
                            if (pair.Key.Equals(ColumnType.PlateId.ToString()))
                                continue;
                            if (pair.Key.Equals(ColumnType.WellPosition.ToString()))
                                continue;

                            writer.WriteStartElement("Result");
                            //add result name(s) if applicable
                            var s = stepSummary.StepColumns.FirstOrDefault(x => x.Item1.Equals(pair.Key));
                            if (s != null)
                            {
                                writer.WriteAttributeString("name", s.Item2);
                            }

                            //add result value(s) if applicable
                            if (pair.Value.DisplayData != null) { writer.WriteAttributeString("value", pair.Value.DisplayData.ToString()); }

                            //add colors
                            var c = (pair.Value.Style.BackgroundColor != null)
                                        ? pair.Value.Style.BackgroundColor.Value.ToString()
                                        : "default";
                            // A null background or foreground colour is written as the literal
                            // default, so every Result carries both colour attributes.
                            writer.WriteAttributeString("backgroundcolor", c);

                            c = (pair.Value.Style.ForegroundColor != null)
                                        ? pair.Value.Style.ForegroundColor.Value.ToString()
                                        : "default";
                            writer.WriteAttributeString("foregroundcolor", c);

                            // Strikethrough styling is reported as disabled and italic as
                            // extrapolated, using bool.ToString, which yields True or False.
                            writer.WriteAttributeString("disabled", pair.Value.Style.Strikethrough.ToString());
                            writer.WriteAttributeString("extrapolated", pair.Value.Style.Italic.ToString());

                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement(); //end sample
                        writer.WriteEndElement(); //end well
                    }

                    writer.WriteEndElement(); //end plate
                }
                writer.WriteEndElement(); //end header name (e.g. Replicates, Averages, Group Averages etc) 

            }
        }

        private void WriteMisc(XmlWriter writer)
        {
            // The wrapper is written only when at least one step exists, so an empty Steps list
            // adds nothing. Its element name comes from a resource string, whose text must
            // therefore be a valid XML name.
            if (_summaryResponse.Steps.Any())
            {
                writer.WriteStartElement(Platform_Domain.SummaryTabMisc);

                foreach (var stepSummary in _summaryResponse.Steps)
                {
                    // The branch is chosen from the first item's type and then applied to every
                    // item in the step. A step must hold at least one item for First to succeed,
                    // and a type matching none of the cases writes nothing for that step.
                    var type = stepSummary.Items.First().Type;

                    switch (type)
                    {
                        case SummaryItemType.StandardCurveFit:
                            foreach (var item in stepSummary.Items)
                            {
                                writer.WriteStartElement("Item");
                                writer.WriteAttributeString("name", item.Name);
                                writer.WriteAttributeString("type", item.Type.ToString());

                                //standards
                                writer.WriteStartElement("Standards");
                                foreach (var row in item.Rows)
                                {
                                    writer.WriteStartElement("Result");

                                    // Each column key becomes an attribute name, so keys must be
                                    // valid XML names and unique within a row.
                                    foreach (var pair in row)
                                    {
                                        writer.WriteAttributeString(pair.Key, pair.Value.DisplayData.ToString());
                                    }
                                    // A standard row counts as disabled if any of its cells is
                                    // struck through, and this is written as lowercase true or
                                    // false.
                                    writer.WriteAttributeString("disabled", row.Any(x=> x.Value.Style.Strikethrough) ? "true":"false");
                                    writer.WriteEndElement();
                                }

                                writer.WriteEndElement();

                                //equation

                                var stdItem = item as StandardCurveSummaryItem;

                                writer.WriteStartElement("Equations");

                                // Equations is always written for a standard-curve item. It stays
                                // empty unless the item is a StandardCurveSummaryItem whose curve
                                // is a StandardCurve.
                                if (stdItem != null)
                                {
                                    var curve = stdItem.StandardCurve as StandardCurve;

                                    if (curve != null)
                                    {
                                        // The fit is looked up by the item's sample group. Single
                                        // requires exactly one fit with that key and throws on
                                        // none or several; the same lookup is repeated for the
                                        // generic equation, the coefficients and R-squared.
                                        var equation =
                                             curve.CurveFits.Single(x => x.Key == stdItem.SampleGroupId).Value
                                                .EquationString;
                                        if (!string.IsNullOrEmpty(equation))
                                        {
                                            writer.WriteStartElement("Equation");
                                            writer.WriteAttributeString("value", equation);
                                            writer.WriteEndElement();
                                        }
                                        
                                        var generic_equation =
                                            curve.CurveFits.Single(x => x.Key == stdItem.SampleGroupId).Value
                                                .GenericEquationString;
                                        
                                        if (!string.IsNullOrEmpty(generic_equation))
                                        {
                                            writer.WriteStartElement("GenericEquation");
                                            writer.WriteAttributeString("value", generic_equation);

                                            var coefficients =
                                                curve.CurveFits.Single(x => x.Key == stdItem.SampleGroupId).Value
                                                    .GenericEquationCoefficients;

                                            // Coefficients are ordered by name ignoring case, so
                                            // keys b, A and c come out as A, b, c, whatever their
                                            // order in the source collection.
                                            foreach(var coeff in coefficients.OrderBy(o=> o.Key, StringComparer.InvariantCultureIgnoreCase))
                                            {
                                                writer.WriteStartElement("Coefficient");
                                                writer.WriteAttributeString("name", coeff.Key);
                                                writer.WriteAttributeString("value", coeff.Value);
                                                writer.WriteEndElement();
                                            }
                                            writer.WriteEndElement();
                                        }

                                        //r-squared values
                                        writer.WriteStartElement("RSquared");
                                        // R-squared text comes from the CalculationRSquared
                                        // resource format string rather than from the value's
                                        // default text.
                                        writer.WriteAttributeString("value", string.Format(Reporting.CalculationRSquared,
                                            curve.CurveFits.Single(x => x.Key == stdItem.SampleGroupId).Value.RSquared));


                                        writer.WriteEndElement();
                                    }
                                }
                                // Closes Equations, then the Item element.
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                            }

                            break;
                        case SummaryItemType.DoseResponseFit:
                            foreach (var item in stepSummary.Items)
                            {
                                writer.WriteStartElement("Item");
                                writer.WriteAttributeString("name", item.Name);
                                writer.WriteAttributeString("type", item.Type.ToString());

                                writer.WriteStartElement("Results");

                                // Distinct group names are gathered in first-seen order in the
                                // same way plates are gathered for replicates; the lazy query sees
                                // each name as soon as it is added.
                                var groups = new List<string>();
                                foreach (
                                    var groupCell in
                                        item.Rows.SelectMany(row => row, (row, pair) => new { row, pair })
                                            .Where(d => d.pair.Key.Equals(ColumnType.Group.ToString()))
                                            .Where(d => !groups.Contains((string)d.pair.Value.DisplayData))
                                            .Select(d => d.pair))
                                {
                                    groups.Add(groupCell.Value.DisplayData.ToString());
                                }

                                foreach (var grp in groups)
                                {
                                    writer.WriteStartElement("Group");
                                    writer.WriteAttributeString("name", grp);

                                    // Every row whose Group cell matches this group is copied into
                                    // a dictionary, and each of its other columns is written as an
                                    // Ed element.
                                    foreach (
                                        var groupRow in
                                            item.Rows.SelectMany(row => row, (row, pair) => new { row, pair })
                                                .Where(d => d.pair.Key.Equals(ColumnType.Group.ToString()))
                                                .Where(d => d.pair.Value.DisplayData.Equals(grp))
                                                .Select(d => d.row.ToDictionary(x => x.Key, x => x.Value)).ToList())
                                    {
                                        foreach (var pair in groupRow)
                                        {
                                            if (pair.Key.Equals(ColumnType.Group.ToString()))
                                                continue;
                                            // First throws if a column has no StepColumns entry,
                                            // so every non-group column in a dose-response row
                                            // must have a display name mapped there.
                                            var name = item.StepColumns.First(x => x.Item1.Equals(pair.Key)).Item2;
                                            writer.WriteStartElement("Ed");
                                            writer.WriteAttributeString("name", name);
                                            writer.WriteAttributeString("value", pair.Value.DisplayData.ToString());
                                            writer.WriteEndElement();
                                        }
                                    }

                                    writer.WriteEndElement();
                                }

                                writer.WriteEndElement();
                                {
                                    // Unlike the standard-curve branch, every curve fit of the
                                    // dose response is written, not just one chosen by group.
                                    // Equations stays empty if the item or its curve is not of the
                                    // expected type.
                                    var doseItem = item as DoseResponseSummaryItem;
                                    writer.WriteStartElement("Equations");
                                    if (doseItem != null)
                                    {
                                        var doseCurve = doseItem.DoseResponse as DoseResponse;
                                        if (doseCurve != null)
                                        {
                                            foreach (var curveFits in doseCurve.CurveFits)
                                            {
                                                var equation = curveFits.Value.EquationString;

                                                if (!string.IsNullOrEmpty(equation))
                                                {
                                                    writer.WriteStartElement("Equation");
                                                    writer.WriteAttributeString("value", equation);
                                                    writer.WriteEndElement();
                                                }

                                                var generic_equation =
                                                    curveFits.Value
                                                        .GenericEquationString;

                                                if (!string.IsNullOrEmpty(generic_equation))
                                                {
                                                    writer.WriteStartElement("GenericEquation");
                                                    writer.WriteAttributeString("value", generic_equation);

                                                    var coefficients =
                                                        curveFits.Value
                                                            .GenericEquationCoefficients;

                                                    foreach (var coeff in coefficients.OrderBy(o => o.Key, StringComparer.InvariantCultureIgnoreCase))
                                                    {
                                                        writer.WriteStartElement("Coefficient");
                                                        writer.WriteAttributeString("name", coeff.Key);
                                                        writer.WriteAttributeString("value", coeff.Value);
                                                        writer.WriteEndElement();
                                                    }
                                                    writer.WriteEndElement();
                                                }

                                                writer.WriteStartElement("RSquared");
                                                // R-squared here is the value's own ToString text,
                                                // not the resource format used for standard curves.
                                                writer.WriteAttributeString("value", curveFits.Value.RSquared.ToString());
                                                writer.WriteEndElement();

                                            }
                                        }
                                    }
                                    writer.WriteEndElement();
                                }

                                writer.WriteEndElement();
                            }
                            break;
                        case SummaryItemType.Parameter:
                            foreach (var item in stepSummary.Items)
                            {
                                writer.WriteStartElement("Item");
                                writer.WriteAttributeString("name", item.Name);
                                writer.WriteAttributeString("type", item.Type.ToString());

                                // Each row becomes a Rule whose name and value come from the
                                // ParameterName and ParameterValue cells; any other column in the
                                // row is ignored.
                                foreach (var row in item.Rows)
                                {
                                    writer.WriteStartElement("Rule");
                                    foreach (var pair in row)
                                    {
                                        if (pair.Key.Equals(ColumnType.ParameterName.ToString()))
                                        {
                                            writer.WriteAttributeString("name", pair.Value.DisplayData.ToString());
                                        }
                                        if (pair.Key.Equals(ColumnType.ParameterValue.ToString()))
                                        {
                                            writer.WriteAttributeString("value", pair.Value.DisplayData.ToString());
                                        }
                                    }

                                    writer.WriteEndElement();
                                }

                                writer.WriteEndElement();
                            }
                            break;
                    }

                }

                // Closes the miscellaneous wrapper opened above, after all steps have been
                // written.
                writer.WriteEndElement();
            }
        }
    }
}
