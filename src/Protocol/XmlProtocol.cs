/*
 * Writes the session's protocol as nested XML under a ProtocolSteps root. Header entries from
 * BaseProtocol.ProtocolHeader become flat elements named by their labels. Process entries from
 * BaseProtocol.ProcessProtocols are walked in dictionary order. Entries whose label column is
 * divisible by 3 open ProtocolStep elements whose nesting follows that column, and the others
 * become child elements or open groups inside the current step. xPathDepth counts the open steps
 * and stepIterator counts the open groups inside them, so groups are closed before steps; Range
 * and Coordinate values are parsed into attributes.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using System.Xml;

namespace Brimerel.MIP.Reader.Reporting.Protocol
{
    using Session = Brimerel.MIP.Platform.Domain.Session;

    /// <summary>
    /// static helper class to Export Typical Well Protocol  to XML
    /// </summary>
    internal static class XmlProtocol
    {
        #region static methods

        /// <summary>
        /// Create XML Protocol Export.
        /// The PMT and PD oriented protocol will not all be available.
        /// </summary>
        /// <param name="session">type Session containing protocol</param>
        /// <param name="writer">type XmlWriter used to create the protocol</param>
        public static void CreateProtocolExport(Session session, XmlWriter writer)
        {
            // pre selection of xml elements
            // tree depth of the Header
            const int headerXPathDepth = 3;
            // running read current depth
            int xPathDepth = 0;
            // tree depth of the last opened protocol step
            int stepDepth = 0;
            // Label column of the last step or value entry written; a new step compares its own
            // column with it to decide how many open steps to close, and each step closed lowers
            // it by 3.
            int cellNumber = 0;

            // iterator for endtag process
            int stepIterator = 0;
            // Set once a Selection or MultiplePointsPerWell group has been opened and not cleared
            // afterwards; it decides whether flagged entries other than Selection are written.
            bool hasSelectionType = false;

            writer.WriteStartElement("ProtocolSteps");

            // process header and protocols
            BaseProtocol.Initialize(session, false, headerXPathDepth);
            // Both dictionaries are read only after BaseProtocol.Initialize, which is called here
            // with false where the PDF and Excel exports pass true.
            Dictionary<int, Tuple<Tuple<string, string>, Tuple<int, int>>> dictionaryProtocolHeader = BaseProtocol.ProtocolHeader(session);
            Dictionary<Tuple<Tuple<int, bool>, StepType>, Tuple<Tuple<string, string>, Tuple<int, int>>> dictionaryProtocolProcess = BaseProtocol.ProcessProtocols(session);

            foreach (var protocol in dictionaryProtocolHeader)
                {
                // Header entries in column 0 or with an empty label are skipped; each other one
                // becomes an element named by its label, with the value as its text.
                if (protocol.Value.Item2.Item1 == 0 || string.IsNullOrEmpty(protocol.Value.Item1.Item1))
                    {
                    continue;
                    }

                writer.WriteElementString(protocol.Value.Item1.Item1, protocol.Value.Item1.Item2);
                }

            foreach (var protocol in dictionaryProtocolProcess)
                {
                // Process entries with an empty label write nothing and leave every counter
                // unchanged.
                if (string.IsNullOrEmpty(protocol.Value.Item1.Item1))
                    {
                    continue;
                    }

                // Steps sit in columns 0, 3, 6 and so on, and each step of 3 columns is one
                // nesting level.
                if (protocol.Value.Item2.Item1 % 3 == 0)
                    {
                    // check exiting xml contenxt. If we have unclosed content while changing
                    // the protocol group we have to close it first
                    while (stepIterator > 0)
                        {
                        // Open selection-type groups have to be closed before step elements,
                        // because they were opened after them and XmlWriter closes in reverse order.
                        writer.WriteEndElement();
                        stepIterator--;
                        }

                    // if we have positioning Element we have to look
                    // at tree depth changevor additional end elemens
                    if (cellNumber == protocol.Value.Item2.Item1 &&
                        xPathDepth == stepDepth &&
                        xPathDepth > 0)
                        {
                        // Example: with a step open at column 3 and depth 2, a second step at
                        // column 3 closes the first, dropping to depth 1 and cellNumber 0, so the
                        // two become siblings under the column 0 step.
                        writer.WriteEndElement();
                        xPathDepth--;
                        cellNumber = cellNumber - 3;
                        }

                    // Closes steps until the last column is left of the new one. A new step at
                    // column 0 after an entry at column 4, at depth 2, closes twice, with
                    // cellNumber going 4, 1, -2, and opens directly under the root at depth 1.
                    while (cellNumber >= protocol.Value.Item2.Item1 && xPathDepth > 0)
                        {
                        writer.WriteEndElement();
                        xPathDepth--;
                        cellNumber = cellNumber - 3;
                        }

                    //increase tree depth and insert new parent element
                    xPathDepth++;

                    writer.WriteStartElement("ProtocolStep");
                    writer.WriteAttributeString("name", protocol.Value.Item1.Item1);
                    // stepDepth keeps the depth right after opening, which the equality check
                    // above compares on the next step.
                    cellNumber = protocol.Value.Item2.Item1;
                    stepDepth = xPathDepth;
                    }

                else
                    {
                    // selection type no content to describe only xml parent names
                    if (string.IsNullOrEmpty(protocol.Value.Item1.Item2))
                        {
                        // An entry without a value opens a group element named by its label. A
                        // group that is already open is closed first, so consecutive groups become
                        // siblings, and the continue keeps cellNumber at its last value.
                        if (stepIterator > 0)
                            {
                            writer.WriteEndElement();
                            stepIterator--;
                            }

                        stepIterator++;
                        writer.WriteStartElement(protocol.Value.Item1.Item1);

                        if (protocol.Value.Item1.Item1 == "MultiplePointsPerWell")
                            {
                            hasSelectionType = true;
                            }

                        continue;
                        }

                    // Open groups are closed while the last column is right of this entry's
                    // column, with cellNumber lowered by one for each group closed.
                    while (cellNumber > protocol.Value.Item2.Item1 && stepIterator > 0)
                        {
                        writer.WriteEndElement();
                        stepIterator--;
                        cellNumber--;
                        }

                    // The boolean in the key selects structured output; without it the entry is
                    // written as a plain element with its value as text.
                    if (protocol.Key.Item1.Item2)
                        {
                        if (protocol.Value.Item1.Item1 == "Selection")
                            {
                            // A Selection element carries the value as its count attribute and
                            // stays open, counted in stepIterator, so later entries nest inside it
                            // until a step, another group or the end closes it.
                            writer.WriteStartElement(protocol.Value.Item1.Item1);
                            writer.WriteAttributeString("count", protocol.Value.Item1.Item2);
                            hasSelectionType = true;
                            stepIterator++;
                            }

                        else if (hasSelectionType)
                            {
                            // Flagged entries other than Selection are written only after a
                            // selection group has been seen, and each is closed again below.
                            writer.WriteStartElement(protocol.Value.Item1.Item1);

                            if (protocol.Value.Item1.Item1 == "Range")
                                {
                                // at least XLS and XLSX
                                string t_startRow = string.Empty;
                                string t_endRow = string.Empty;
                                int t_startCol = 0;
                                int t_endCol = 0;
                                string placeHolder = string.Empty;

                                // Letters before the first digit become the start row, and the
                                // digits up to a dash become the start column; letters after the
                                // dash become the end row, and the remaining digits become the end
                                // column. The digit that ends a letter run also starts the number,
                                // because the next check runs on the same character. "A1-H12"
                                // gives startcol 1, startrow A, endcol 12 and endrow H.
                                foreach (char c in protocol.Value.Item1.Item2)
                                    {
                                    // search for start Element
                                    if (string.IsNullOrEmpty(t_startRow))
                                        {
                                        if (Char.IsLetter(c))
                                            {
                                            placeHolder += c.ToString();
                                            }

                                        else if (Char.IsDigit(c))
                                            {
                                            t_startRow = placeHolder;
                                            placeHolder = string.Empty;
                                            }
                                        }

                                    // search for start row
                                    if (t_startCol == 0 && !string.IsNullOrEmpty(t_startRow))
                                        {
                                        if (Char.IsDigit(c))
                                            {
                                            placeHolder += c.ToString();
                                            }

                                        else if (c == '-')
                                            {
                                            // Convert.ToInt16 throws an OverflowException for a
                                            // number above 32767.
                                            t_startCol = Convert.ToInt16(placeHolder);
                                            placeHolder = string.Empty;
                                            }
                                        }

                                    // search for end row
                                    if (string.IsNullOrEmpty(t_endRow) && t_startCol != 0 && !string.IsNullOrEmpty(t_startRow))
                                        {
                                        if (Char.IsLetter(c))
                                            {
                                            placeHolder += c.ToString();
                                            }

                                        else if (Char.IsDigit(c))
                                            {
                                            t_endRow = placeHolder;
                                            placeHolder = string.Empty;
                                            }
                                        }

                                    // search for end column
                                    if (t_endCol == 0 &&
                                        !string.IsNullOrEmpty(t_endRow) &&
                                        t_startCol != 0 &&
                                        !string.IsNullOrEmpty(t_startRow) &&
                                        Char.IsDigit(c))
                                        {
                                        placeHolder += c.ToString();
                                        }
                                    }

                                // The end column is only known once the characters run out.
                                // Without a dash the start column stays 0 and the digits land
                                // here, so "B7" gives startcol 0, startrow B, endcol 7 and an
                                // empty endrow.
                                if (!string.IsNullOrEmpty(placeHolder) && t_endCol == 0)
                                    {
                                    t_endCol = Convert.ToInt16(placeHolder);
                                    placeHolder = string.Empty;
                                    }

                                writer.WriteAttributeString("startcol", t_startCol.ToString());
                                writer.WriteAttributeString("startrow", t_startRow.ToString());
                                writer.WriteAttributeString("endcol", t_endCol.ToString());
                                writer.WriteAttributeString("endrow", t_endRow.ToString());
                                }

                            else if (protocol.Value.Item1.Item1 == "Coordinate")
                                {
                                // Values shorter than ten characters are parsed like a range
                                // start, so "C5" gives col 5 and row C. Longer values are not
                                // parsed; only their single characters at index 3 and 9 are
                                // written as X and Y.
                                if (protocol.Value.Item1.Item2.Length < 10)
                                    {
                                    // XLS and XLSX
                                    string t_startRow = string.Empty;
                                    int t_startCol = 0;
                                    string columnIndex = string.Empty;

                                    foreach (char c in protocol.Value.Item1.Item2)
                                        {
                                        // search for row
                                        if (string.IsNullOrEmpty(t_startRow))
                                            {
                                            if (Char.IsLetter(c))
                                                {
                                                columnIndex += c.ToString();
                                                }

                                            else if (Char.IsDigit(c))
                                                {
                                                t_startRow = columnIndex;
                                                columnIndex = string.Empty;
                                                }
                                            }

                                        // search for column
                                        if (t_startCol == 0 && !string.IsNullOrEmpty(t_startRow) && Char.IsDigit(c))
                                            {
                                            columnIndex += c.ToString();
                                            }
                                        }

                                    if (!string.IsNullOrEmpty(columnIndex) && t_startCol == 0)
                                        {
                                        t_startCol = Convert.ToInt16(columnIndex);
                                        columnIndex = string.Empty;
                                        }

                                    writer.WriteAttributeString("col", t_startCol.ToString());
                                    writer.WriteAttributeString("row", t_startRow.ToString());
                                    }

                                else
                                    {
                                    // at CSV format
                                    writer.WriteAttributeString("X", protocol.Value.Item1.Item2[3].ToString());
                                    writer.WriteAttributeString("Y", protocol.Value.Item1.Item2[9].ToString());
                                    }
                                }

                            writer.WriteEndElement();
                            }
                        }

                    else
                        {
                        writer.WriteElementString(protocol.Value.Item1.Item1, protocol.Value.Item1.Item2);
                        }

                    // After a value entry, cellNumber holds that entry's column for the next
                    // comparison; group openings skip this step through the continue above.
                    cellNumber = protocol.Value.Item2.Item1;
                    }
                }

            // A Selection group may still be open inside an empty-value group, so every open group
            // is closed.
            while (stepIterator > 0)
                {
                writer.WriteEndElement();
                stepIterator--;
                }

            // Remaining steps are closed after the groups inside them, and the root is closed
            // last.
            while (xPathDepth > 0)
                {
                writer.WriteEndElement();
                xPathDepth--;
                }

            //close xml
            writer.WriteEndElement();
            }

        #endregion
        }
    }
