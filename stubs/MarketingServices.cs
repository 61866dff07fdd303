// Stand-ins for the two marketing COM components: usage statistics (NOSUsageStatisticsLib) and
// product registration (NOSProductRegistrationLib). No registration dialog is ever due, and
// usage reports go nowhere.
namespace NOSUsageStatisticsLib
{
	public interface INOSMarketingCollectApplicationInfo
	{
		void ApplicationWasStarted(uint applicationId);

		void ApplicationWasClosed(uint applicationId);
	}

	public class NOSMarketingCollectApplicationInfo : INOSMarketingCollectApplicationInfo
	{
		public void ApplicationWasStarted(uint applicationId)
		{
		}

		public void ApplicationWasClosed(uint applicationId)
		{
		}
	}
}

namespace NOSProductRegistrationLib
{
	/// <summary>
	/// Window handle as COM marshals it
	/// </summary>
	public struct _RemotableHandle
	{
		public int fContext;
		public RemotableHandleUnion u;
	}

	public struct RemotableHandleUnion
	{
		public int hInproc;
		public int hRemote;
	}

	public interface INOSMarketingRegistration
	{
		bool ShouldDialogBeShown();

		void ShowDialog(ref _RemotableHandle ownerWindow);
	}

	public class NOSMarketingRegistration : INOSMarketingRegistration
	{
		public bool ShouldDialogBeShown()
		{
			return false;
		}

		public void ShowDialog(ref _RemotableHandle ownerWindow)
		{
		}
	}
}
