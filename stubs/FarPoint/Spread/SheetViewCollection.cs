// Part of the stand-in for the FarPoint spreadsheet control: the sheets of a spread and its tab
// strip (each tab's colour is kept with its sheet and read back).
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace FarPoint.Win.Spread
{
    public class SheetViewCollection : IEnumerable<SheetView>
    {
        private readonly FpSpread spread;
        internal readonly List<SheetView> list = new List<SheetView>();

        internal SheetViewCollection(FpSpread spread)
        {
            this.spread = spread;
        }

        public SheetView this[int index]
        {
            get { return list[index]; }
            set
            {
                list[index].owner = null;
                list[index] = value;
                Adopt(value);
            }
        }

        /// <summary>The sheet of that name, or null.</summary>
        public SheetView this[string name]
        {
            get { return list.FirstOrDefault(s => s.SheetName == name); }
        }

        /// <summary>Setting it adds sheets named Sheet&lt;n&gt; or drops the last ones.</summary>
        public int Count
        {
            get { return list.Count; }
            set
            {
                while (list.Count > value) RemoveAt(list.Count - 1);
                while (list.Count < value)
                {
                    SheetView sheet = new SheetView();
                    sheet.SheetName = "Sheet" + (list.Count + 1);
                    Add(sheet);
                }
            }
        }

        internal void Add(SheetView sheet)
        {
            list.Add(sheet);
            Adopt(sheet);
        }

        public void AddRange(SheetView[] sheets)
        {
            foreach (SheetView sheet in sheets) Add(sheet);
        }

        public void RemoveAt(int index)
        {
            list[index].owner = null;
            list.RemoveAt(index);
            spread.calculation.Changed();
        }

        internal void Clear()
        {
            foreach (SheetView sheet in list) sheet.owner = null;
            list.Clear();
            spread.calculation.Changed();
        }

        private void Adopt(SheetView sheet)
        {
            sheet.owner = spread;
            spread.calculation.Changed();
        }

        public IEnumerator<SheetView> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class TabStrip
    {
        private readonly FpSpread spread;

        internal TabStrip(FpSpread spread)
        {
            this.spread = spread;
        }

        public SheetTab this[int index]
        {
            get { return new SheetTab(spread.Sheets[index]); }
        }

        public bool Editable { get; set; }
    }

    /// <summary>The tab of one sheet.</summary>
    public class SheetTab
    {
        private readonly SheetView sheet;

        internal SheetTab(SheetView sheet)
        {
            this.sheet = sheet;
        }

        public Color BackColor
        {
            get { return sheet.tabBackColor; }
            set { sheet.tabBackColor = value; sheet.Dirty(); }
        }
    }
}
