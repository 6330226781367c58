/*
 * Turns captured command output into rows, each a dictionary from field name to value, stored in
 * Table, which every parse replaces. Parse finds a header line holding all requested names and
 * derives column positions from it. It then slices each later line into a row. ParseRows instead
 * gathers key/value lines into one row. Find and Dump read whatever the last parse left.
 */
using System;
using System.Collections.Generic;

namespace CliInterface
{
    // Escaped table parser...  a bit brutal but should be reliable
    class TableParser
    {
        public List<Dictionary<string, string>> Table { get; set; }

        public TableParser()
        {
            Table = new List<Dictionary<string, string>>();
        }

        enum ParseState
        {
            SEARCHING,
            START_SEPARATOR,
            DATA,
            FINISHED
        }

        /// <summary>
        /// Maps each field name to the (start, width) of its column, as filled by AssignColumns.
        /// The rightmost column has width -1, meaning the rest of the line. It is null after a
        /// failed match.
        /// </summary>
        Dictionary<string, ValueTuple<int, int>> tableFieldColumns;

        /// <summary>
        /// Uses the first occurrence of each name and fails at the first name missing from the
        /// line. A width runs to one character before the next column: fields Name and Status in
        /// "Name   Status" give Name (0, 6) and Status (7, -1). Two names first found at the same
        /// offset make fieldPositions.Add throw.
        /// </summary>
        private bool AssignColumns(string[] fields, string line)
        {
            tableFieldColumns = null;

            var fieldPositions = new Dictionary<int, string>();
            var positions = new List<int>();
            foreach (var field in fields)
            {
                var pos = line.IndexOf(field);
                if (pos >= 0)
                {
                    fieldPositions.Add(pos, field);
                    positions.Add(pos);
                }
                else
                {
                    return false;
                }
            }

            tableFieldColumns = new Dictionary<string, ValueTuple<int, int>>();
            // Sorting by offset makes the widths follow the line's layout, whatever order the
            // fields array uses.
            positions.Sort();
            for (int i = 0; i < positions.Count; ++i)
            {
                int pos = positions[i];

                int width = -1;
                if (i < positions.Count - 1)
                {
                    width = positions[i + 1] - pos - 1;
                }

                string field = fieldPositions[pos];

                tableFieldColumns.Add(field, new ValueTuple<int, int>(pos, width));
            }

            return true;
        }

        /// <summary>
        /// Each usable line adds one key/value pair to a single dictionary, and the first value for
        /// a key wins. A nonzero fieldSeparator takes precedence over columnDivider, and with both
        /// zero nothing is collected. Table always ends with this one row, even when it is empty.
        /// </summary>
        public bool ParseRows(string data, char fieldSeparator = (char)0, int columnDivider = 0)
        {
            // Splitting on both CR and LF and dropping empty entries keeps CRLF endings from
            // producing blank lines.
            var lines = data.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            Table = new List<Dictionary<string, string>>();
            var rowValues = new Dictionary<string, string>();

            foreach (var l in lines)
            {
                if (l.Trim() == "")
                    continue;

                if (fieldSeparator != (char)0)
                {
                    // Split at the first separator only, so a value containing the separator is
                    // kept whole.
                    var keyValue = l.Split(new[] { fieldSeparator }, 2);
                    if (keyValue.Length > 1)
                    {
                        string key = keyValue[0].Trim();
                        string value = keyValue[1].Trim();
                        if (!rowValues.ContainsKey(key)) { rowValues.Add(key, value); }
                    }
                }
                else if (columnDivider != 0)
                {
                    // Lines no longer than the divider are skipped. With columnDivider 10, "Uptime
                    // 3 days" gives key "Uptime" and value "3 days".
                    if (l.Length > columnDivider)
                    {
                        string key = l.Substring(0, columnDivider).Trim();
                        string value = l.Substring(columnDivider).Trim();
                        if (!rowValues.ContainsKey(key)) { rowValues.Add(key, value); }
                    }
                }
            }

            Table.Add(rowValues);

            return (rowValues.Count > 0);
        }

        /// <summary>
        /// Lines before the header are ignored. The result is true only when parsing ends in DATA.
        /// With separators, a non-dashed line right after the header discards that header and the
        /// search restarts on the next line. Without separators, every later nonblank line becomes
        /// a row.
        /// </summary>
        public bool Parse(string[] fields, string data, bool useSeparators)
        {
            var lines = data.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            Table = new List<Dictionary<string, string>>();

            var state = ParseState.SEARCHING;

            foreach (var l in lines)
            {
                if (l.Trim() == "")
                    continue;

                switch (state)
                {

                    case ParseState.SEARCHING:
                        if (AssignColumns(fields, l))
                        {
                            state = useSeparators? ParseState.START_SEPARATOR : ParseState.DATA;
                        }
                        break;

                    case ParseState.START_SEPARATOR:
                        // A separator is any line that starts with fourteen dashes.
                        if (l.StartsWith("--------------"))
                        {
                            state = ParseState.DATA;
                        }
                        else
                        {
                            state = ParseState.SEARCHING;
                        }
                        break;
                    case ParseState.DATA:
                        if (useSeparators)
                        {
                            // separator indicates end of table
                            if (l.StartsWith("--------------"))
                            {
                                // State is DATA here, so this returns true, and text after the
                                // closing separator is never read.
                                return (state == ParseState.DATA);
                            }
                        }

                        var row = new Dictionary<string, string>();

                        foreach (var fp in tableFieldColumns)
                        {
                            (int pos, int len) = fp.Value;

                            string value = "";

                            if (pos < l.Length)
                            {
                                // Values starting past the end of a short line come out empty rather
                                // than throwing; one cut by it keeps the text that is there.
                                if (len < 0)
                                {
                                    value = l.Substring(pos);
                                }
                                else
                                {
                                    value = l.Substring(pos, Math.Min(len, l.Length - pos));
                                }
                            }

                            // Only trailing padding is removed, so leading spaces stay in the
                            // value.
                            row.Add(fp.Key, value.TrimEnd());
                        }

                        Table.Add(row);
                        break;
                }
            }

            return (state == ParseState.DATA);
        }

        /// <summary>
        /// Returns the first row whose keyfield equals keyvalue exactly (case-sensitive), or null.
        /// </summary>
        public Dictionary<string, string> Find(string keyfield, string keyvalue)
        {
            foreach (var row in Table)
            {
                string value;
                if (row.TryGetValue(keyfield, out value) && value == keyvalue)
                {
                    return row;
                }
            }
            return null;
        }

        /// <summary>
        /// Prints each row's pairs to the console, with dashed lines between rows.
        /// </summary>
        public void Dump()
        {
            System.Console.WriteLine("---");
            foreach (var row in Table)
            {
                foreach (var kv in row)
                {
                    System.Console.WriteLine(kv.Key + " = " + kv.Value);
                }
                System.Console.WriteLine("---");
            }
        }
    }
}
