using System.Text.RegularExpressions;

namespace DbView
{
	/// <summary>
	/// Extends the capability of the regular expression class
	/// to provide seperated access of success and matching groups
	/// </summary>
	public class SimpleRegex : Regex
	{
		private Match m_current;

		public SimpleRegex(string source): base(source)
		{
		}

		/// <summary>
		/// Access selected group strings from a matched regular expression
		/// </summary>
		public string this[int index]
		{
			// Valid only after match() has been called, and it reads that last match's groups.
			get { return m_current.Groups[index].Value; }
		}

		/// <summary>
		/// SImple call to match with input string.  The success result is
		/// available from as return value.  The specific groups are available
		/// from an index once the match has succeeded
		/// </summary>
		/// <param name="target"></param>
		/// <returns></returns>
		public bool match(string target)
		{
			m_current = this.Match(target);
			return m_current.Success;
		}
	}
}
