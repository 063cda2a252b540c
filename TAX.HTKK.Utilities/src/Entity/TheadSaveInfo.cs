/*
 * Holds the working state of one XML-saving worker: when the object was made, an id, a row range,
 * an XML document and an int-keyed string map. Every property is a plain read-write wrapper over
 * its field, with no checks.
 */
namespace TAX.HTKK.Utilities.Entity
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// Entity river responsibility for saving xml  
    /// </summary>
    public class TheadSaveInfo
    {
        private DateTime _threadCreated;
        private int _threadId;
        /// <summary>
        /// Starts at 0. Nothing enforces RowStart &lt;= RowEnd or any bounds.
        /// </summary>
        private int _rowStart;
        private int _rowEnd;
        /// <summary>
        /// The constructor leaves this null, so it must be assigned before use.
        /// </summary>
        private XmlDocument _xmlChild;
        private Dictionary<int, string> _dictData;

        /// <summary>
        /// Time to create thread
        /// </summary>
        public DateTime ThreadCreated
        {
            get { return _threadCreated; }
            set { _threadCreated = value; }
        }

        /// <summary>
        /// Thread id identification
        /// </summary>
        public int ThreadId
        {
            get { return _threadId; }
            set { _threadId = value; }
        }

        /// <summary>
        /// Row start analysis 
        /// </summary>
        public int RowStart
        {
            get { return _rowStart; }
            set { _rowStart = value; }
        }

        /// <summary>
        /// row end analyze
        /// </summary>
        public int RowEnd
        {
            get { return _rowEnd; }
            set { _rowEnd = value; }
        }

        /// <summary>
        /// Xml storage
        /// </summary>
        public XmlDocument XmlChild
        {
            get { return _xmlChild; }
            set { _xmlChild = value; }
        }
        public Dictionary<int, string> DictData
        {
            get { return _dictData; }
            set { _dictData = value; }
        }
        public TheadSaveInfo()
        {
            // Local time, captured when the object is constructed, not when any thread starts.
            ThreadCreated = DateTime.Now ;
            ThreadId = 0;
            RowStart = 0;
            RowEnd = 0;
            // Starts empty so callers can add entries straight away, though the setter can later
            // replace it, even with null.
            DictData = new Dictionary<int, string>();
              
        }
    }
}
