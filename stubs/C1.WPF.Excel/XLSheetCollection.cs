// Replacement for the commercial C1 spreadsheet component (C1.WPF.Excel), written for this project:
// the ordered sheets of a workbook.
using System;
using System.Collections;
using System.Collections.Generic;

namespace C1.WPF.Excel
{
    /// <summary>
    /// The sheets of a book in tab order. Names are unique and, as in Excel, compared without
    /// regard to case.
    /// </summary>
    public class XLSheetCollection : IEnumerable<XLSheet>
    {
        private readonly C1XLBook book;
        private readonly List<XLSheet> sheets = new List<XLSheet>();

        internal XLSheetCollection(C1XLBook book)
        {
            this.book = book;
        }

        public int Count => sheets.Count;

        public XLSheet this[int index] => sheets[index];

        /// <summary>The sheet with the given name, or null when there is none.</summary>
        public XLSheet this[string name]
        {
            get
            {
                var index = IndexOf(name);
                return index < 0 ? null : sheets[index];
            }
        }

        /// <summary>Adds an empty sheet at the end.</summary>
        public XLSheet Add(string name)
        {
            CheckName(name, null);
            var sheet = new XLSheet(book, name);
            sheets.Add(sheet);
            return sheet;
        }

        public bool Contains(string name)
        {
            return IndexOf(name) >= 0;
        }

        /// <summary>The position of the sheet with the given name, or -1.</summary>
        public int IndexOf(string name)
        {
            return sheets.FindIndex(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<XLSheet> GetEnumerator()
        {
            return sheets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>Throws when the name is blank or already used by a sheet other than owner.</summary>
        internal void CheckName(string name, XLSheet owner)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A sheet name must not be empty.", nameof(name));
            }

            var index = IndexOf(name);
            if (index >= 0 && sheets[index] != owner)
            {
                throw new ArgumentException($"The book already has a sheet named '{name}'.", nameof(name));
            }
        }

        internal void RemoveAll()
        {
            sheets.Clear();
        }

        /// <summary>Replaces all sheets with ones read from a file (their names are already unique).</summary>
        internal void Replace(IEnumerable<XLSheet> loaded)
        {
            sheets.Clear();
            sheets.AddRange(loaded);
        }
    }
}
