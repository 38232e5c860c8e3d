// Stand-in for Microsoft.Office.Interop.Excel.Range: cell blocks (areas) of an in-memory worksheet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public interface Range : IEnumerable
    {
        Application Application { get; }
        Worksheet Worksheet { get; }
        dynamic Value2 { get; set; }
        dynamic this[object RowIndex, [Optional] object ColumnIndex] { get; set; }
        dynamic get__Default(object RowIndex = null, object ColumnIndex = null);
        Range Cells { get; }
        Range Rows { get; }
        Range Columns { get; }
        Range EntireRow { get; }
        Range EntireColumn { get; }
        Areas Areas { get; }
        int Count { get; }
        dynamic CountLarge { get; }
        int Row { get; }
        int Column { get; }
        dynamic Hidden { get; set; }
        RangeAddress Address { get; }
        string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
            object External = null, object RelativeTo = null);
        string get_AddressLocal(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
            object External = null, object RelativeTo = null);
        Range SpecialCells(XlCellType Type, object Value = null);
        dynamic Select();
        dynamic Copy(object Destination = null);
        dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone,
            object SkipBlanks = null, object Transpose = null);
        dynamic Sort(object Key1 = null, XlSortOrder Order1 = XlSortOrder.xlAscending, object Key2 = null, object Type = null,
            XlSortOrder Order2 = XlSortOrder.xlAscending, object Key3 = null, XlSortOrder Order3 = XlSortOrder.xlAscending,
            XlYesNoGuess Header = XlYesNoGuess.xlNo, object OrderCustom = null, object MatchCase = null,
            XlSortOrientation Orientation = XlSortOrientation.xlSortColumns, XlSortMethod SortMethod = XlSortMethod.xlPinYin,
            XlSortDataOption DataOption1 = XlSortDataOption.xlSortNormal, XlSortDataOption DataOption2 = XlSortDataOption.xlSortNormal,
            XlSortDataOption DataOption3 = XlSortDataOption.xlSortNormal);
        dynamic AutoFit();
        Font Font { get; }
        RangeIndexer Range { get; }
    }

    internal struct Area
    {
        public int R1, C1, R2, C2;
        public Area(int r1, int c1, int r2, int c2) { R1 = r1; C1 = c1; R2 = r2; C2 = c2; }
        public bool Contains(Area a) => R1 <= a.R1 && C1 <= a.C1 && a.R2 <= R2 && a.C2 <= C2;
        public long Size => (long)(R2 - R1 + 1) * (C2 - C1 + 1);
    }

    public class RangeClass : Range
    {
        internal const int MaxRow = 1048576, MaxCol = 16384;
        internal readonly Worksheet ws;
        internal readonly List<Area> areas;
        private readonly int kind; // 0 cells, 1 rows, 2 columns

        internal RangeClass(Worksheet ws, Area a, int kind) : this(ws, new List<Area> { a }, kind) { }
        internal RangeClass(Worksheet ws, List<Area> areas, int kind) { this.ws = ws; this.areas = areas; this.kind = kind; }

        private Area A => areas[0];
        private RangeClass Sub(int r1, int c1, int r2, int c2, int k) => new RangeClass(ws, new Area(r1, c1, r2, c2), k);
        internal static bool Missing(object o) => o == null || o is System.Reflection.Missing;

        public Application Application => ws.Application;
        public Worksheet Worksheet => ws;
        public Range Cells => new RangeClass(ws, areas, 0);
        public Range Rows => new RangeClass(ws, areas, 1);
        public Range Columns => new RangeClass(ws, areas, 2);
        public Range EntireRow => new RangeClass(ws, areas.Select(a => new Area(a.R1, 1, a.R2, MaxCol)).ToList(), 1);
        public Range EntireColumn => new RangeClass(ws, areas.Select(a => new Area(1, a.C1, MaxRow, a.C2)).ToList(), 2);
        public Areas Areas => new Areas(areas.Select(a => new RangeClass(ws, a, 0)).ToList<Range>());
        public int Row => A.R1;
        public int Column => A.C1;
        private long Total => kind == 1 ? A.R2 - A.R1 + 1L : kind == 2 ? A.C2 - A.C1 + 1L : areas.Sum(a => a.Size);
        /// <summary>
        /// Count is capped at int.MaxValue in this stub, while Excel raises an overflow error when
        /// a range holds more cells than an int can count, so CountLarge has to be read instead.
        /// </summary>
        public int Count => (int)Math.Min(int.MaxValue, Total);
        public dynamic CountLarge => Total;
        public Font Font => new Font(this);
        public RangeIndexer Range => new RangeIndexer(ws, A.R1, A.C1);
        public RangeAddress Address => new RangeAddress(this);
        /// <summary>
        /// AutoFit changes no row height or column width in this stub and always returns true,
        /// unlike Excel, which resizes the rows or columns to fit their contents.
        /// </summary>
        public dynamic AutoFit() => true;

        public dynamic this[object RowIndex, [Optional] object ColumnIndex]
        {
            get => At(RowIndex, ColumnIndex);
            set => At(RowIndex, ColumnIndex).Value2 = value;
        }

        public dynamic get__Default(object RowIndex = null, object ColumnIndex = null) => At(RowIndex, ColumnIndex);

        private RangeClass At(object RowIndex, object ColumnIndex)
        {
            int i = Convert.ToInt32(RowIndex);
            if (!Missing(ColumnIndex)) { int r = A.R1 + i - 1, c = A.C1 + Convert.ToInt32(ColumnIndex) - 1; return Sub(r, c, r, c, 0); }
            if (kind == 1) return Sub(A.R1 + i - 1, A.C1, A.R1 + i - 1, A.C2, 1);
            if (kind == 2) return Sub(A.R1, A.C1 + i - 1, A.R2, A.C1 + i - 1, 2);
            int w = A.C2 - A.C1 + 1, row = A.R1 + (i - 1) / w, col = A.C1 + (i - 1) % w;
            return Sub(row, col, row, col, 0);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var a in areas)
            {
                if (kind == 1) for (int r = a.R1; r <= a.R2; r++) yield return Sub(r, a.C1, r, a.C2, 1);
                else if (kind == 2) for (int c = a.C1; c <= a.C2; c++) yield return Sub(a.R1, c, a.R2, c, 2);
                else for (int r = a.R1; r <= a.R2; r++) for (int c = a.C1; c <= a.C2; c++) yield return Sub(r, c, r, c, 0);
            }
        }

        internal IEnumerable<Tuple<int, int>> Each()
        {
            foreach (var a in areas) for (int r = a.R1; r <= a.R2; r++) for (int c = a.C1; c <= a.C2; c++) yield return Tuple.Create(r, c);
        }

        // The stored (non-blank) cells inside area a, as (row, column, value).
        internal static List<Tuple<int, int, object>> Stored(_Worksheet ws, Area a)
        {
            var list = new List<Tuple<int, int, object>>();
            lock (ws.sync)
            {
                if (a.Size > ws.cells.Count)
                {
                    foreach (var kv in ws.cells)
                    {
                        int r = (int)(kv.Key >> 15), c = (int)(kv.Key & 0x7FFF);
                        if (r >= a.R1 && r <= a.R2 && c >= a.C1 && c <= a.C2) list.Add(Tuple.Create(r, c, kv.Value));
                    }
                }
                else
                {
                    for (int r = a.R1; r <= a.R2; r++)
                        for (int c = a.C1; c <= a.C2; c++)
                            if (ws.cells.TryGetValue(_Worksheet.Key(r, c), out object v)) list.Add(Tuple.Create(r, c, v));
                }
            }
            return list;
        }

        public dynamic Value2
        {
            get
            {
                if (A.Size == 1) return ws.Get(A.R1, A.C1);
                var arr = (object[,])Array.CreateInstance(typeof(object), new[] { A.R2 - A.R1 + 1, A.C2 - A.C1 + 1 }, new[] { 1, 1 });
                foreach (var t in Stored(ws, A)) arr[t.Item1 - A.R1 + 1, t.Item2 - A.C1 + 1] = t.Item3;
                return arr;
            }
            set
            {
                object v = value;
                foreach (var a in areas)
                {
                    // An array smaller than an area fills only the overlapping cells here and
                    // leaves the rest of the area as it was, whereas Excel writes #N/A into the
                    // cells the array does not reach.
                    if (v is object[,] arr)
                    {
                        int r0 = arr.GetLowerBound(0), c0 = arr.GetLowerBound(1);
                        for (int r = 0; r <= Math.Min(a.R2 - a.R1, arr.GetLength(0) - 1); r++)
                            for (int c = 0; c <= Math.Min(a.C2 - a.C1, arr.GetLength(1) - 1); c++)
                                ws.Set(a.R1 + r, a.C1 + c, arr[r0 + r, c0 + c]);
                    }
                    else if (v == null) foreach (var t in Stored(ws, a)) ws.Set(t.Item1, t.Item2, null);
                    else for (int r = a.R1; r <= a.R2; r++) for (int c = a.C1; c <= a.C2; c++) ws.Set(r, c, v);
                }
            }
        }

        /// <summary>
        /// Only hidden rows are tracked. Setting Hidden on columns here hides every row they span
        /// instead of the columns, and a partly hidden block reads false. Excel requires whole rows
        /// or columns and gives null for a mixed block.
        /// </summary>
        public dynamic Hidden
        {
            get { lock (ws.sync) return ws.hiddenRows.GetViewBetween(A.R1, A.R2).Count == A.R2 - A.R1 + 1; }
            set
            {
                bool hide = Convert.ToBoolean((object)value);
                lock (ws.sync)
                {
                    foreach (var a in areas) for (int r = a.R1; r <= a.R2; r++) { if (hide) ws.hiddenRows.Add(r); else ws.hiddenRows.Remove(r); }
                    ws.version++;
                }
            }
        }

        /// <summary>
        /// Type and Value are ignored in this stub. Every call returns the cells outside hidden
        /// rows, which Excel does only for xlCellTypeVisible, and hidden columns are not left out.
        /// </summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            var result = new List<Area>();
            foreach (var a in areas)
            {
                int start = a.R1;
                List<int> hidden;
                lock (ws.sync) hidden = ws.hiddenRows.GetViewBetween(a.R1, a.R2).ToList();
                foreach (int h in hidden) { if (h > start) result.Add(new Area(start, a.C1, h - 1, a.C2)); start = h + 1; }
                if (start <= a.R2) result.Add(new Area(start, a.C1, a.R2, a.C2));
            }
            if (result.Count == 0) throw new COMException("No cells were found.");
            return new RangeClass(ws, result, 0);
        }

        public dynamic Select()
        {
            ws.Activate();
            ws.selection = this;
            ((ApplicationClass)ws.Application).RaiseSelectionChange(ws, this);
            return true;
        }

        public dynamic Copy(object Destination = null)
        {
            if (Destination is RangeClass d) PasteFrom(d, this);
            else ((ApplicationClass)ws.Application).clipboard = this;
            return true;
        }

        /// <summary>
        /// Paste, Operation, SkipBlanks and Transpose are ignored in this stub. Every call clears
        /// the target block and copies the copied range's stored values, where Excel can paste only
        /// values or formats, add or subtract, skip blanks or transpose.
        /// </summary>
        public dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone,
            object SkipBlanks = null, object Transpose = null)
        {
            PasteFrom(this, (RangeClass)((ApplicationClass)ws.Application).clipboard);
            return true;
        }

        private static void PasteFrom(RangeClass to, RangeClass from)
        {
            Area s = from.A, t = to.A;
            var target = new Area(t.R1, t.C1, Math.Min(MaxRow, t.R1 + s.R2 - s.R1), Math.Min(MaxCol, t.C1 + s.C2 - s.C1));
            var values = Stored(from.ws, s);
            foreach (var c in Stored(to.ws, target)) to.ws.Set(c.Item1, c.Item2, null);
            foreach (var c in values) to.ws.Set(c.Item1 - s.R1 + t.R1, c.Item2 - s.C1 + t.C1, c.Item3);
        }

        /// <summary>
        /// Only the three keys, their orders and Header are used here. xlGuess is treated as no
        /// header rather than guessed, and MatchCase, OrderCustom, Orientation and the data options
        /// are ignored, so rows are always reordered by column values without regard to case.
        /// </summary>
        public dynamic Sort(object Key1 = null, XlSortOrder Order1 = XlSortOrder.xlAscending, object Key2 = null, object Type = null,
            XlSortOrder Order2 = XlSortOrder.xlAscending, object Key3 = null, XlSortOrder Order3 = XlSortOrder.xlAscending,
            XlYesNoGuess Header = XlYesNoGuess.xlNo, object OrderCustom = null, object MatchCase = null,
            XlSortOrientation Orientation = XlSortOrientation.xlSortColumns, XlSortMethod SortMethod = XlSortMethod.xlPinYin,
            XlSortDataOption DataOption1 = XlSortDataOption.xlSortNormal, XlSortDataOption DataOption2 = XlSortDataOption.xlSortNormal,
            XlSortDataOption DataOption3 = XlSortDataOption.xlSortNormal)
        {
            Area a = A;
            int first = Header == XlYesNoGuess.xlYes ? a.R1 + 1 : a.R1, w = a.C2 - a.C1 + 1;
            var rows = new List<object[]>();
            for (int r = first; r <= a.R2; r++) { var row = new object[w]; for (int c = 0; c < w; c++) row[c] = ws.Get(r, a.C1 + c); rows.Add(row); }
            IOrderedEnumerable<object[]> sorted = null;
            foreach (var k in new[] { Tuple.Create(Key1, Order1), Tuple.Create(Key2, Order2), Tuple.Create(Key3, Order3) })
            {
                if (Missing(k.Item1)) continue;
                int col = (k.Item1 is string s ? Parse(ws, s) : (RangeClass)k.Item1).Column - a.C1;
                Func<object[], object> key = row => row[col];
                bool desc = k.Item2 == XlSortOrder.xlDescending;
                sorted = sorted == null ? rows.OrderBy(key, new CellOrder(desc)) : sorted.ThenBy(key, new CellOrder(desc));
            }
            if (sorted == null) return true;
            var result = sorted.ToList();
            for (int r = 0; r < result.Count; r++) for (int c = 0; c < w; c++) ws.Set(first + r, a.C1 + c, result[r][c]);
            return true;
        }

        // Excel's sort order: numbers, then text (ignoring case), then logical values; blanks always last.
        private class CellOrder : IComparer<object>
        {
            private readonly bool desc;
            public CellOrder(bool desc) { this.desc = desc; }
            private static int Rank(object o) => o is double ? 0 : o is string ? 1 : 2;
            public int Compare(object x, object y)
            {
                if (x == null || y == null) return x == null ? (y == null ? 0 : 1) : -1;
                int c = Rank(x) != Rank(y) ? Rank(x).CompareTo(Rank(y))
                    : x is string sx ? string.Compare(sx, (string)y, StringComparison.CurrentCultureIgnoreCase) : ((IComparable)x).CompareTo(y);
                return desc ? -c : c;
            }
        }

        /// <summary>
        /// ReferenceStyle and RelativeTo are ignored in this stub, so xlR1C1 still gives an A1
        /// address, unlike Excel.
        /// </summary>
        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
            object External = null, object RelativeTo = null)
        {
            bool ra = Missing(RowAbsolute) || Convert.ToBoolean(RowAbsolute), ca = Missing(ColumnAbsolute) || Convert.ToBoolean(ColumnAbsolute);
            string s = string.Join(",", areas.Select(a => Format(a, ra, ca)));
            return !Missing(External) && Convert.ToBoolean(External) ? "[" + ws.Parent.Name + "]" + ws.Name + "!" + s : s;
        }

        public string get_AddressLocal(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
            object External = null, object RelativeTo = null) => get_Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo);

        internal static string ColumnName(int c) => c <= 0 ? "" : ColumnName((c - 1) / 26) + (char)('A' + (c - 1) % 26);

        private static string Format(Area a, bool ra, bool ca)
        {
            Func<int, string> R = r => (ra ? "$" : "") + r, C = c => (ca ? "$" : "") + ColumnName(c);
            if (a.C1 == 1 && a.C2 == MaxCol) return R(a.R1) + ":" + R(a.R2);
            if (a.R1 == 1 && a.R2 == MaxRow) return C(a.C1) + ":" + C(a.C2);
            string s = C(a.C1) + R(a.R1);
            return a.Size == 1 ? s : s + ":" + C(a.C2) + R(a.R2);
        }

        // Parses an A1 reference such as "B2", "$A$1:$C$9", "A:B", "3:5", "Sheet1!A1:B2" or several joined by commas.
        internal static RangeClass Parse(Worksheet ws, string text, int rowOffset = 1, int colOffset = 1)
        {
            var list = new List<Area>();
            foreach (string part0 in text.Split(','))
            {
                string part = part0.Trim();
                int bang = part.LastIndexOf('!');
                if (bang >= 0) { ws = (Worksheet)ws.Parent.Worksheets[part.Substring(0, bang).Trim('\'')]; part = part.Substring(bang + 1); }
                string[] ends = part.Replace("$", "").ToUpperInvariant().Split(':');
                var p1 = Cell(ends[0]);
                var p2 = ends.Length > 1 ? Cell(ends[1]) : p1;
                int r1 = p1.Item1, r2 = p2.Item1, c1 = p1.Item2, c2 = p2.Item2;
                if (r1 == 0) { r1 = 1; r2 = MaxRow; } else { r1 += rowOffset - 1; r2 += rowOffset - 1; }
                if (c1 == 0) { c1 = 1; c2 = MaxCol; } else { c1 += colOffset - 1; c2 += colOffset - 1; }
                // Parts listed with commas are merged through AddArea here when they touch or
                // overlap, so "A1,A2" becomes one area and "A1,A1" counts one cell. Excel keeps
                // each listed part as its own area.
                AddArea(list, new Area(Math.Min(r1, r2), Math.Min(c1, c2), Math.Max(r1, r2), Math.Max(c1, c2)));
            }
            return new RangeClass(ws, list, 0);
        }

        private static Tuple<int, int> Cell(string s)
        {
            int i = 0, c = 0;
            while (i < s.Length && s[i] >= 'A' && s[i] <= 'Z') c = c * 26 + (s[i++] - 'A' + 1);
            if (i == 0 && s.Length == 0) throw new FormatException("Not a reference.");
            return Tuple.Create(i < s.Length ? int.Parse(s.Substring(i)) : 0, c);
        }

        // Adds an area, merging it with areas it touches along a full edge or that contain it (as Excel's Union does).
        internal static void AddArea(List<Area> list, Area x)
        {
            for (int i = 0; i < list.Count; i++)
            {
                Area a = list[i];
                if (a.Contains(x)) return;
                if (x.Contains(a) || (a.C1 == x.C1 && a.C2 == x.C2 && a.R1 <= x.R2 + 1 && x.R1 <= a.R2 + 1)
                    || (a.R1 == x.R1 && a.R2 == x.R2 && a.C1 <= x.C2 + 1 && x.C1 <= a.C2 + 1))
                {
                    list.RemoveAt(i);
                    AddArea(list, new Area(Math.Min(a.R1, x.R1), Math.Min(a.C1, x.C1), Math.Max(a.R2, x.R2), Math.Max(a.C2, x.C2)));
                    return;
                }
            }
            list.Add(x);
        }
    }

    public class Areas : IEnumerable
    {
        private readonly List<Range> list;
        internal Areas(List<Range> list) { this.list = list; }
        public int Count => list.Count;
        public Range this[int Index] => list[Index - 1];
        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    // Range[Cell1, Cell2] of a worksheet or (relative to its first cell) of a range.
    public class RangeIndexer
    {
        private readonly Worksheet ws;
        private readonly int row, col;
        internal RangeIndexer(Worksheet ws, int row, int col) { this.ws = ws; this.row = row; this.col = col; }

        public Range this[object Cell1, [Optional] object Cell2]
        {
            get
            {
                var a = Cell1 is string s ? RangeClass.Parse(ws, s, row, col) : (RangeClass)Cell1;
                if (RangeClass.Missing(Cell2)) return a;
                var b = Cell2 is string s2 ? RangeClass.Parse(ws, s2, row, col) : (RangeClass)Cell2;
                Area x = a.areas[0], y = b.areas[0];
                return new RangeClass(ws, new Area(Math.Min(x.R1, y.R1), Math.Min(x.C1, y.C1), Math.Max(x.R2, y.R2), Math.Max(x.C2, y.C2)), 0);
            }
        }
    }

    // Range.Address: usable as a string (absolute A1 address) and as Address[RowAbsolute, ColumnAbsolute, ReferenceStyle, ...].
    public sealed class RangeAddress
    {
        private readonly RangeClass r;
        internal RangeAddress(RangeClass r) { this.r = r; }

        public string this[object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
            object External = null, object RelativeTo = null] => r.get_Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo);

        public override string ToString() => r.get_Address();
        public override bool Equals(object obj) => obj != null && ToString() == obj.ToString();
        public override int GetHashCode() => ToString().GetHashCode();
        public static implicit operator string(RangeAddress a) => a?.ToString();
        public static bool operator ==(RangeAddress a, RangeAddress b) => (string)a == (string)b;
        public static bool operator !=(RangeAddress a, RangeAddress b) => (string)a != (string)b;
    }
}
