/*
 * Wraps another IServerDatabase so that reading Server or Database returns the wrapped value with
 * newlines, carriage returns and tabs removed and outer spaces trimmed. Writes pass straight
 * through unchanged.
 */
using System;

namespace DbView
{
    public interface IServerDatabase
    {
        string Server
        { get; set; }
        string Database
        { get; set; }
    }

    public class ServerDatabaseWrapper : IServerDatabase
    {
        IServerDatabase m_impl;
        public ServerDatabaseWrapper(IServerDatabase wrapping)
        {
            m_impl = wrapping;
        }

        public string Database
        {
            get { return adjust_property(m_impl.Database); }
            set { m_impl.Database = value; }
        }

        public string Server
        {
            get { return adjust_property(m_impl.Server); }
            set { m_impl.Server = value; }
        }

        /// <summary>
        /// Removes line breaks and tabs anywhere in the value, then strips spaces only at the ends.
        /// For example, ' my&lt;tab&gt;db &lt;newline&gt;' becomes 'mydb'. A null value is returned
        /// as null.
        /// </summary>
        private string adjust_property(string name)
        {
            string result = name;
            if (result != null)
            {
                result = result.Replace("\n", "");
                result = result.Replace("\r", "");
                result = result.Replace("\t", "");
                result = result.Trim(' ');
            }
            return result;
        }
    }
}
