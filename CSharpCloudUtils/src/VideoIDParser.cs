/*
 * Splits a video ID on '_' and exposes its first four parts; with a null ID or fewer than four
 * parts, every getter returns "".
 */
using System;

namespace CSharpCloudUtils
{
	public class VideoIDParser
	{
		private bool m_initialized = false;
		private string m_videoID = "";
		private string[] m_parts;

		public VideoIDParser( string videoID )
		{
			m_videoID = videoID;

			if ( m_videoID == null )
			{
				Console.WriteLine( "VideoIDParser: Error 1 while parse video ID" );
				return;
			}

			m_parts = m_videoID.Split( '_' );
			// Parts beyond the fourth are kept but never read, e.g. "a_b_c_d_e" gives hash "d".
			if ( ( m_parts == null ) || ( m_parts.Length < 4 ) )
			{
				Console.WriteLine( "VideoIDParser: Error 2 while parse video ID" );
				return;
			}

			m_initialized = true;
		}

		public string GetB2BID()
		{
			if ( !m_initialized )
				return "";
			return m_parts[0];
		}

		public string GetB2BSID()
		{
			if ( !m_initialized )
				return "";
			return m_parts[1];
		}

		public string GetFormat()
		{
			if ( !m_initialized )
				return "";
			return m_parts[2];
		}

		public string GetHash()
		{
			if ( !m_initialized )
				return "";
			return m_parts[3];
		}
	}
}
