/*
 * Data classes shaped for XmlSerializer describe a catalog (a type plus a list of CatalogItem
 * rows), a display configuration (dmconfig holding CatalogConfigEntry records, each listing cell
 * column bindings) and a PathDm record of file locations. The classes only carry values;
 * dmconfig.ToXML is the one method that turns an object graph into text. Almost every value is a
 * string, so callers parse numbers, dates and flags themselves; only isCqt and dmNew are booleans.
 * Properties without an XML attribute become child elements, and a null property is left out of
 * the output.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace HTKKDanhmuc
{
    /// <summary>
    /// Catalog root: type is a child element, and items is a wrapping items element whose entries
    /// take the element name item from CatalogItem's XmlType.
    /// </summary>
    [System.Serializable()]
    public class danhmuc
    {
        private string _type;
        public string type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Stays null until assigned, and after deserializing when the items element is absent, so
        /// code reading a danhmuc must allow for null.
        /// </summary>
        private List<CatalogItem> _items;
        public List<CatalogItem> items
        {
            get { return _items; }
            set { _items = value; }
        }
    }

    /// <summary>
    /// One catalog row: id comes from an attribute, and every other public property maps to a child
    /// element of the same name, so element names in the data must match these property names
    /// exactly, including case.
    /// </summary>
    [System.Serializable()]
    [XmlType("item")]
    public class CatalogItem
    {

        #region Custom Property
        private string _id;
        [XmlAttribute("id")]
        public string id
        {
            get { return _id; }
            set { _id = value; }
        }
        #endregion Custom Property

        private string _check;
        public string check
        {
            get { return _check; }
            set { _check = value; }
        }
        private string _bold;
        public string bold
        {
            get { return _bold; }
            set { _bold = value; }
        }
        private string _ma;
        public string ma
        {
            get { return _ma; }
            set { _ma = value; }
        }
        private string _macha;
        public string macha
        {
            get { return _macha; }
            set { _macha = value; }
        }
        private string _ten;
        public string ten
        {
            get { return _ten; }
            set { _ten = value; }
        }
        private string _hltu;
        public string hltu
        {
            get { return _hltu; }
            set { _hltu = value; }
        }
        private string _hlden;
        public string hlden
        {
            get { return _hlden; }
            set { _hlden = value; }
        }
        private string _thuesuat;
        public string thuesuat
        {
            get { return _thuesuat; }
            set { _thuesuat = value; }
        }
        private string _dvt;
        public string dvt
        {
            get { return _dvt; }
            set { _dvt = value; }
        }
        private string _mamuc;
        public string mamuc
        {
            get { return _mamuc; }
            set { _mamuc = value; }
        }
        private string _matieumuc;
        public string matieumuc
        {
            get { return _matieumuc; }
            set { _matieumuc = value; }
        }
        private string _giatoithieu;
        public string giatoithieu
        {
            get { return _giatoithieu; }
            set { _giatoithieu = value; }
        }
        private string _giatoida;
        public string giatoida
        {
            get { return _giatoida; }
            set { _giatoida = value; }
        }
        private string _cancu;
        public string cancu
        {
            get { return _cancu; }
            set { _cancu = value; }
        }
        private string _ngayhlvbpq;
        public string ngayhlvbpq
        {
            get { return _ngayhlvbpq; }
            set { _ngayhlvbpq = value; }
        }
        private string _cqtgia;
        public string cqtgia
        {
            get { return _cqtgia; }
            set { _cqtgia = value; }
        }
        private string _cqtsoqd;
        public string cqtsoqd
        {
            get { return _cqtsoqd; }
            set { _cqtsoqd = value; }
        }
        private string _cqtngayqd;
        public string cqtngayqd
        {
            get { return _cqtngayqd; }
            set { _cqtngayqd = value; }
        }
        private string _cqthltu;
        public string cqthltu
        {
            get { return _cqthltu; }
            set { _cqthltu = value; }
        }
        private string _cqthlden;
        public string cqthlden
        {
            get { return _cqthlden; }
            set { _cqthlden = value; }
        }
        /// <summary>
        /// The only non-string value of the row; it is false when its element is missing.
        /// </summary>
        private bool _isCqt;
        public bool isCqt
        {
            get { return _isCqt; }
            set { _isCqt = value; }
        }
        private string _level;
        public string level
        {
            get { return _level; }
            set { _level = value; }
        }
        private string _mucthu;
        public string mucthu
        {
            get { return _mucthu; }
            set { _mucthu = value; }
        }
        private string _manhom;
        public string manhom
        {
            get { return _manhom; }
            set { _manhom = value; }
        }
        private string _tentinh;
        public string tentinh
        {
            get { return _tentinh; }
            set { _tentinh = value; }
        }

        private string _ghichu;
        public string ghichu
        {
            get { return _ghichu; }
            set { _ghichu = value; }
        }

        /// <summary>
        /// These auto-properties serialize exactly like the backed properties above, as child
        /// elements named after the property.
        /// </summary>
        public string ids { get; set; }
        public string makhoangsan { get; set; }
        public string cqtma { get; set; }
        public string masothue { get; set; }
        public string idchuaNhom { get; set; }
        public string maks { get; set; }
        public string mst { get; set; }
        public string ma_dm283 { get; set; }
    }

    /// <summary>
    /// One column binding of a configuration entry; all three values come from attributes of a cell
    /// element, not from child elements.
    /// </summary>
    [System.Serializable()]
    public class cell
    {

        private string _col;
        [XmlAttribute("col")]
        public string col
        {
            get { return _col; }
            set { _col = value; }
        }

        private string _field;
        [XmlAttribute("field")]
        public string field
        {
            get { return _field; }
            set { _field = value; }
        }

        private string _ctltype;
        [XmlAttribute("ctltype")]
        public string ctltype
        {
            get { return _ctltype; }
            set { _ctltype = value; }
        }
    }

    /// <summary>
    /// Written as a dmcf element: type and checkbox are attributes, while start, active and the
    /// cells list are child elements, the list wrapped in a cells element with one cell element per
    /// entry.
    /// </summary>
    [System.Serializable()]
    [XmlType("dmcf")]
    public class CatalogConfigEntry
    {
        private string _type;
        [XmlAttribute("type")]
        public string type
        {
            get { return _type; }
            set { _type = value; }
        }

        private string _checkbox;
        [XmlAttribute("checkbox")]
        public string checkbox
        {
            get { return _checkbox; }
            set { _checkbox = value; }
        }

        private string _start;
        public string start
        {
            get { return _start; }
            set { _start = value; }
        }

        private string _active;
        public string active
        {
            get { return _active; }
            set { _active = value; }
        }

        private List<cell> _cells;
        public List<cell> cells
        {
            get { return _cells; }
            set { _cells = value; }
        }
    }

    /// <summary>
    /// Root of the display configuration, holding one CatalogConfigEntry per catalog type.
    /// </summary>
    [System.Serializable()]
    public class dmconfig
    {
        private string _version;
        [XmlAttribute("version")]
        public string version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Serialized as a dmcfs element wrapping one dmcf element per entry; when null it is left
        /// out of ToXML output.
        /// </summary>
        private List<CatalogConfigEntry> _dmcfs;
        public List<CatalogConfigEntry> dmcfs
        {
            get { return _dmcfs; }
            set { _dmcfs = value; }
        }
        /// <summary>
        /// Serializes the whole configuration, with every entry and cell, through XmlSerializer
        /// into a StringWriter; because a StringWriter reports UTF-16, the XML declaration in the
        /// returned string names utf-16, which matters if the text is later saved in another
        /// encoding.
        /// </summary>
        public string ToXML()
        {
            using (var stringwriter = new System.IO.StringWriter())
            {
                // GetType gives the runtime type, so a subclass of dmconfig is serialized with its
                // own members as well.
                var serializer = new XmlSerializer(this.GetType());
                serializer.Serialize(stringwriter, this);
                return stringwriter.ToString();
            }
        }
    }

    /// <summary>
    /// Holds file locations in one of two shapes chosen by constructor: dmNew is true for the
    /// four-argument form and false for the two-argument form, and only the fields that form sets
    /// are filled, the rest staying null, so readers should check dmNew first.
    /// </summary>
    [System.Serializable]
    public class PathDm
    {

        public bool dmNew { get; set; }

        public string pathDataDm { get; set; }

        public string pathSaveInt { get; set; }

        public string pathSaveDataFile { get; set; }
                
        /// <summary>
        /// Holds a list of paths, and the four-argument constructor stores the caller's list
        /// reference itself, so later changes to that list show through here.
        /// </summary>
        public List<string> pathDonGiaTinh { get; set; }       

        public string pathSaveIntOld { get; set; }
        public string pathSaveDataFileOld { get; set; }

        public PathDm(string pDataDm, string pSaveInt, string pSaveDataFile, List<string> pathDGTinh)
        {
            this.dmNew = true;
            this.pathDataDm = pDataDm;
            this.pathSaveInt = pSaveInt;
            this.pathSaveDataFile = pSaveDataFile;
            this.pathDonGiaTinh = pathDGTinh;
        }
        public PathDm(string pSaveIntOld, string pSaveDataFileOld)
        {
            this.dmNew = false;
            this.pathSaveIntOld = pSaveIntOld;
            this.pathSaveDataFileOld = pSaveDataFileOld;
        }
    }
}
