/*
 * Stores an Application together with a raw time zone interface pointer, without using either
 * further.
 */
namespace PocketOutlook
{
	public class TimeZone
	{
		private Application m_application;
		private System.IntPtr m_pITimeZone;

		/// <summary>
		/// The pointer is passed by ref but only read, so the caller's variable stays unchanged.
		/// </summary>
		public TimeZone(Application application, ref System.IntPtr rpITimeZone)
		{
			m_application = application;
			m_pITimeZone = rpITimeZone;
		}
	}
}
