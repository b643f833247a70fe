/*
 * Reads and writes text through a StreamReader or StreamWriter over a file, an embedded resource
 * or an in-memory string, with one character of pushback. With the encrypt flag set, bytes are
 * XORed with a sequence from GetNextCode. Open decodes a whole file into a MemoryStream before
 * reading, and writes collect in a MemoryStream that Close encodes into the file.
 * CreateStreamFromFile resolves the path and opens the stream, and GStringList is a string list
 * searched through GSystem.CompareStrings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GSystem
{
	public class GStream
	{
		private StreamReader m_read = null;
		private StreamWriter m_write = null;
		private Stream m_stream;
		private bool m_encrypt;
		private String m_pPath;
		private int m_key;
		private int m_lastCh = -1;
		private int m_code;
		public GStream(bool encrypt)
		{
			m_encrypt = encrypt;
			if (m_encrypt)
			{
				string szDeviceId = GApplication.GetDeviceId();
				m_key = 0;
				foreach (char c in szDeviceId)
				{
					m_key += c;
				}
			}
		}

		/// <summary>
		/// Each call advances m_code and yields its low byte. Each GStream starts with m_code at
		/// its default, so Close and Open produce the same sequence, and XORing twice restores the
		/// bytes.
		/// </summary>
		int GetNextCode()
		{
			m_code = m_code * (m_code >> 4) + 85;
			return m_code & 0xff;
		}

		public GStream(string str)
		{
			m_stream = new MemoryStream(Encoding.UTF8.GetBytes(str));
			m_read = new StreamReader(m_stream);
		}

		public string ReadToEnd()
		{
			return m_read.ReadToEnd();
		}

		public GResult GetChar(out int pRet)
		{
			// A character pushed back by UngetChar is returned first; only one is held, so a
			// second UngetChar replaces it.
			if (m_lastCh != -1)
			{
				pRet = m_lastCh;
				m_lastCh = -1;
				return GResult.Ok;
			}
			// At the end of input, or when the stream was not opened for reading, pRet is -1 and
			// Fail is returned.
			pRet = -1;
			if (m_read != null)
			{
				pRet = m_read.Read();
				if (pRet != -1)
				{
					return GResult.Ok;
				}
				return GResult.Fail;
			}
			return GResult.Fail;
		}

		public Stream GetStream()
		{
			return m_stream;
		}

		/// <summary>
		/// Empties the stream so that what is written next starts it anew.
		/// </summary>
		public GResult Truncate()
		{
			if (m_stream == null || !m_stream.CanWrite)
			{
				return GResult.Fail;
			}
			m_read = null;
			m_stream.SetLength(0);
			m_write = new StreamWriter(m_stream) { AutoFlush = true };
			return GResult.Ok;
		}

		public void UngetChar(int ch)
		{
			m_lastCh = ch;
		}

		/// <summary>
		/// For an encrypted write, nothing reaches the file until Close. The buffer is encoded and
		/// written here, and a write error is returned as Fail. Skipping Close loses the data.
		/// </summary>
		public GResult Close()
		{
			GResult res = GResult.Ok;
			if (m_encrypt)
			{
				if (m_stream != null)
				{
					if (m_read != null)
					{
						m_read.Close();
						m_stream.Close();
					}
					else if (m_pPath != null && m_write != null)
					{
						// The flush puts all buffered text into the MemoryStream before it is
						// rewound and encoded; FileMode.Create replaces any existing file.
						m_write.Flush();
						try
						{
							m_stream.Seek(0, SeekOrigin.Begin);
							using BinaryWriter w = new BinaryWriter(File.Open(m_pPath, FileMode.Create));
							int ch;
							while ((ch = m_stream.ReadByte()) != -1)
							{
								ch ^= GetNextCode();
								w.Write((Byte)ch);
							}
							w.Close();
						}
						catch (Exception)
						{
							res = GResult.Fail;
						}
						m_write.Close();
						m_stream.Close();
					}
				}
			}
			else
			{
				if (m_read != null)
				{
					m_read.Close();
					m_read.Dispose();
					m_read = null;
				}
				else if (m_write != null)
				{
					m_write.Close();
					m_write.Dispose();
					m_write = null;
				}
			}
			if(m_stream != null)
			{
				m_stream.Close();
				m_stream.Dispose();
				m_stream = null;
			}
			return res;
		}

		public GResult PutChar(int ch)
		{
			if (m_write != null)
			{
				m_write.Write((Char)ch);
				return GResult.Ok;
			}
			return GResult.Fail;
		}

		public GResult PutByte(Byte b)
		{
			if (m_write != null)
			{
				// Flushing first keeps characters written before this byte ahead of it in the
				// underlying stream.
				m_write.Flush();
				m_write.BaseStream.WriteByte(b);
				return GResult.Ok;
			}
			return GResult.Fail;
		}

		public GResult WriteString(string str)
		{
			if (m_write != null)
			{
				m_write.Write(str);
				return GResult.Ok;
			}
			return GResult.Fail;
		}

		private GResult Open(string pPath, string pMode)
		{
			// A path that starts with "r:" names an embedded resource, read from the rest of the
			// path whatever the mode.
			if (GSystem.CompareStrings(pPath, "r:", 2) == 0)
			{
				m_stream = GSystem.GetStreamFromResource(pPath.Substring(2));
				if (m_stream != null)
				{
					m_read = new StreamReader(m_stream);
				}
				if (m_read != null)
				{
					return GResult.Ok;
				}
				return GResult.Fail;
			}
			try
			{
				if (pMode[0] == 'r')
				{
					if (File.Exists(pPath) == false)
					{
						return GResult.Fail;
					}
					if (m_encrypt)
					{
						using BinaryReader r = new BinaryReader(File.Open(pPath, FileMode.Open));
						m_stream = new MemoryStream();

						try
						{
							int ch;
							// BinaryReader.ReadByte throws EndOfStreamException at the end of the
							// file, so the empty catch below is what ends this loop.
							while ((ch = r.ReadByte()) != -1)
							{
								ch ^= GetNextCode();
								m_stream.WriteByte((Byte)ch);
							}
						}
						catch (EndOfStreamException)
						{
						}
						r.Close();
						m_stream.Seek(0, SeekOrigin.Begin);
						m_read = new StreamReader(m_stream);
					}
					else
					{
						m_stream = File.OpenRead(pPath);
						m_read = new StreamReader(m_stream);
					}
				}
				else if (pMode[0] == 'w')
				{
					if (m_encrypt)
					{
						m_pPath = pPath;
						m_stream = new MemoryStream();
						m_write = new StreamWriter(m_stream);
					}
					else
					{
						m_write = File.CreateText(pPath);
					}
				}
				return GResult.Ok;
			}
			catch (Exception)
			{
				return GResult.Fail;
			}
		}

		public static GResult CreateStreamFromFile(string pPath, string pMode, out GStream pRet, bool encrypt = false)
		{
			GResult hr = GResult.Ok;
			pRet = null;
			GStream pStream = new GStream(encrypt);
			string pIdeFile;

			// Write mode asks GetAbsolutePath for a path that may be created. pRet stays null
			// unless both resolving and opening return Ok, and the first failing result is
			// returned.
			if ((hr = GSystem.GetAbsolutePath(pPath, out pIdeFile, pMode[0] == 'w')) == GResult.Ok)
			{
				if ((hr = pStream.Open(pIdeFile, pMode)) == GResult.Ok)
				{
					pRet = pStream;
				}
			}
			return hr;
		}
	}

	public class GStringList : List<string>
	{
		private void Copy(GStringList pDst)
		{
			for(int i = 0; i < Count; i++)
			{
				pDst.Add(this[i]);
			}
		}

		public GResult AddString(string pString, bool unique = false)
		{
			if(unique)
			{
				// With unique set, a string that CompareStrings already finds is not added again,
				// and Ok is still returned.
				if(FindString(pString) == GResult.Ok)
				{
					return GResult.Ok;
				}
			}
			Add(pString);
			return GResult.Ok;
		}

		public GResult FindString(string pStr)
		{
			return FindString(pStr, out int idx);
		}

		public GResult FindString(string pStr, out int pRet)
		{
			// Returns the index of the first match, or False with pRet at -1 when there is none.
			pRet = -1;
			for (int i = 0; i < Count; i++)
			{
				if (GSystem.CompareStrings(pStr, this[i]) == 0)
				{
					pRet = i;
					return GResult.Ok;
				}
			}
			return GResult.False;
		}

		private int GetCount()
		{
			return Count;
		}
	}
}
