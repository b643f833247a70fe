/*
 * Holds one XML attribute as a tag and value string pair; the value stays null until SetValue, and
 * Clone makes an independent copy.
 */
namespace GSystem
{
	class XmlAttribute
	{
		public string m_pTag;
		public string m_pValue;

		public XmlAttribute(string pTag)
		{
			m_pTag   = pTag;
			m_pValue = null;
		}

		private XmlAttribute(string pTag, string pValue)
		{
			m_pTag   = pTag;
			m_pValue = pValue;
		}

		~XmlAttribute()
		{
		}

		public GResult SetValue(string pValue)
		{
			m_pValue = pValue;
			return GResult.Ok;
		}

		public GResult Clone(out XmlAttribute pRet)
		{
			// SetValue on the copy replaces only the copy's field, so the original keeps its
			// value.
			pRet = new XmlAttribute(m_pTag, m_pValue);
			return GResult.Ok;
		}
	}
}
