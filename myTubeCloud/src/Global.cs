/*
 * Holds the one MobileServiceClient, built by the static constructor on first use of Global and
 * shared by every CloudClient.
 */
using Microsoft.WindowsAzure.MobileServices;

namespace myTube.Cloud
{
	public static class Global
	{
		public static MobileServiceClient myTubeService;

        static Global()
		{
            myTubeService = new MobileServiceClient("https://mobile-service.example/", "YOUR_APPLICATION_KEY");
        }
	}
}
