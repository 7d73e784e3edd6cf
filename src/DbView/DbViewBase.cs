/*
 * Defines an abstract database view whose title and description come from the ViewParams it is
 * built with. Subclasses fill a DataSet through GetMainDSet and may override the protected virtual
 * hooks that decide editability, read-only state, extra context-menu items and what happens to
 * edits when the DataSet is closed. Each public member that reaches a hook forwards to it, so an
 * override changes what callers see without touching the public surface.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace DbView
{
    /// <summary>
    /// Summary description for DbViewBase.
    /// </summary>
    public abstract class DbViewBase
    {
        private ViewParams  m_Params        = null;

        private string      m_Title         = null;
        private string      m_Description   = null;

        private bool        m_IsEditable    = false;
        private bool        m_IsReadonly    = true;

        public DbViewBase(ViewParams vp)
        {
            // The constructor reads vp at once, so a null ViewParams throws here.
            m_Params        = vp;

            Title           = m_Params.DisplayName;
            Description     = m_Params.Name;

            // Every new view starts neither editable nor writable.
            m_IsEditable    = false;
            m_IsReadonly    = true;
        }

        public ViewParams ViewParams
        {
            get
            {
                return m_Params;
            }
        }

        public string Title
        {
            get
            {
                return m_Title;
            }
            set
            {
                m_Title = value;
            }
        }

        public string Description
        {
            get
            {
                return m_Description;
            }
            set
            {
                m_Description = value;
            }
        }

        abstract public void GetMainDSet(string strConnectionString,
                                         string strseek, bool searchSource,
                                         out DataSet dset);
        /// <summary>
        /// The getter asks CanEditFlag rather than reading the field, so an override can report a
        /// different value than the setter stored.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return CanEditFlag();
            }
            set
            {
                m_IsEditable = value;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return GetReadOnlyFlag();
            }
            set
            {
                // Writes are dropped while the view cannot be edited: with IsEditable false,
                // setting IsReadOnly to false leaves it true.
                if (CanEditFlag())
                    m_IsReadonly = value;
            }
        }

        /// <summary>
        /// Returns whatever CommitEdits decides; the base version reports true without touching the
        /// DataSet.
        /// </summary>
        public bool OnCloseDataSet(DataSet dset)
        {
            return CommitEdits(dset);
        }

        /// <summary>
        /// Forwards to AddExtraPopupItems, which adds nothing unless a subclass overrides it.
        /// </summary>
        public void AddPopupItems( ContextMenu menu, System.EventHandler[] handler_list ) {
            AddExtraPopupItems(menu, handler_list);
        }
        protected virtual void AddExtraPopupItems( ContextMenu menu, System.EventHandler[] handler_list ) {}
        protected virtual bool GetReadOnlyFlag() {
            return m_IsReadonly;
        }

        protected virtual bool CanEditFlag()
        {
            return m_IsEditable;
        }
        protected virtual bool CommitEdits(DataSet dset)
        {
            return true;
        }
    }
}
