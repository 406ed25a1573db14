/*
 * Carries one note's category, author names, creation and modification dates, privacy flag and
 * text as read-only values for COM clients; the full constructor sets every field once and the
 * properties only return them.
 */
using System;
using System.Runtime.InteropServices;

namespace TrackIt.Business.COMInterop
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("1D41469B-C40C-480A-937A-4B82796C86FB")]
    public class NoteInfo : INoteInfo
    {
        #region Constructors
        /// <summary>
        /// Leaves the strings null, the flag false and both dates at default(DateTime), which
        /// differs from TypeUtility.NullDateTime, so IsDateTimeNull returns false for them.
        /// </summary>
        public NoteInfo()
        { }

        /// <summary>
        /// Stores each argument as given with no null or range checks, so a null string or sentinel
        /// date passes straight through to the matching property.
        /// </summary>
        public NoteInfo(string categoryDescription, string createdBy, DateTime createdDate,
            bool isPrivate, string lastModifiedBy, DateTime lastModifiedDate, string text)
        {
            _categoryDescription = categoryDescription;
            _createdBy = createdBy;
            _createdDate = createdDate;
            _isPrivate = isPrivate;
            _lastModifiedBy = lastModifiedBy;
            _lastModifiedDate = lastModifiedDate;
            _text = text;
        }
        #endregion Constructors

        #region Properties
        public string CategoryDescription
        {
            get
            {
                return _categoryDescription;
            }
        }

        public string CreatedBy
        {
            get
            {
                return _createdBy;
            }
        }

        public DateTime CreatedDate
        {
            get
            {
                return _createdDate;
            }
        }

        public bool IsPrivate
        {
            get
            {
                return _isPrivate;
            }
        }

        public string LastModifiedBy
        {
            get
            {
                return _lastModifiedBy;
            }
        }

        public DateTime LastModifiedDate
        {
            get
            {
                return _lastModifiedDate;
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
        }
        #endregion Properties

        #region Fields
        /// <summary>
        /// No member writes these fields after construction, so a note's values cannot change once
        /// it is built.
        /// </summary>
        private string _categoryDescription;
        private string _createdBy;
        private DateTime _createdDate;
        private bool _isPrivate;
        private string _lastModifiedBy;
        private DateTime _lastModifiedDate;
        private string _text;
        #endregion Fields
    }
}
