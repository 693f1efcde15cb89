/*
 * Refreshes the app's pinned secondary tiles from a background task that can render XAML. It first
 * picks a render scale from the app's memory limit, then configures the YouTube client and signs
 * in with a stored refresh token if there is one. Next it walks every secondary tile and redraws
 * those that describe a video list. Progress, the final tally and any per-tile exceptions are
 * written to local settings as it goes, and the deferral taken before the first await is completed
 * only after the loop ends.
 */
using RykenTube;
using System;
using System.Collections.Generic;
using Windows.ApplicationModel.Background;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI.Notifications;
using Windows.UI.StartScreen;
using Windows.UI.Xaml.Media.Imaging;
using Windows.Web.Http.Filters;

namespace WindowsPhoneBackgroundTask
{
    /// <summary>
    /// Deriving from XamlRenderingBackgroundTask is what lets OnRun render XAML elements into
    /// bitmaps outside the foreground app.
    /// </summary>
    sealed class TileUpdateTask2 : XamlRenderingBackgroundTask
    {
        const string Tag = "BackgroundTask";

        private void WriteMemory()
        {
        }

        /// <summary>
        /// AppMemoryUsageLimit is in bytes, so dividing by 1048576 gives megabytes; for example,
        /// 31457280 bytes gives 30.0.
        /// </summary>
        private double TotalMemory
        {
            get
            {
                return (MemoryManager.AppMemoryUsageLimit / 1048576.0);
            }
        }

        /// <summary>
        /// True when the two values differ by at most 1, inclusive; 29.5 and 30.5 give true, 29 and
        /// 30.01 give false.
        /// </summary>
        private bool close(double val1, double val2)
        {
            return (Math.Abs(val1 - val2) <= 1);
        }



        protected override async void OnRun(IBackgroundTaskInstance taskInstance)
        {
            int renderTaskCount = 0;
            int tileCount = 0;
            int totalTiles;
            string exceptions = "";
            ApplicationData.Current.LocalSettings.Values["BackgroundTaskExceptions"] = "";
            // Scale applied to each rendered tile image, chosen below by memory limit: under 30 MB
            // gives 0.39, from 30 up to 40 MB gives 0.6, otherwise 0.65 stays.
            double tileSizeMult = 0.65;

            ThumbnailQuality quality = ThumbnailQuality.Medium;
            if (TotalMemory < 30)
            {
                quality = ThumbnailQuality.Medium;
                tileSizeMult = 0.39;
            }
            else if (TotalMemory < 40)
            {
                tileSizeMult = 0.6;
            }

            // Reports 30 MB of extra pressure so the garbage collector runs more eagerly while
            // bitmaps are rendered.
            GC.AddMemoryPressure(30 * 1048576);

            myTube.TileHelper.Platform = myTube.PlatformType.WindowsPhone;
            ApplicationData.Current.LocalSettings.Values["BackgroundTaskLastRun"] = DateTimeOffset.Now;
            // Each stage overwrites this key, so the stored value shows the last stage the run
            // reached.
            ApplicationData.Current.LocalSettings.Values["BackgroundTaskState"] = "Running";

            // Each call to the factory builds a new filter allowing up to 128 connections per
            // server, with automatic decompression and no proxy.
            RykenTube.YouTube.GetFilterMethod = delegate
            {
                var filter = new HttpBaseProtocolFilter();
                filter.MaxConnectionsPerServer = 128;
                filter.AutomaticDecompression = true;
                filter.UseProxy = false;
                return filter;
            };
            RykenTube.YouTube.ClientID = "***REMOVED***";
            RykenTube.YouTube.DeveloperKey = "***REMOVED***";
            RykenTube.YouTube.RedirectUri = "urn:ietf:wg:oauth:2.0:oob";
            RykenTube.YouTube.ClientSecret = "***REMOVED***";
            RykenTube.YouTube.APIKey = "***REMOVED***";
            // The static client settings are all assigned before init is called.
            RykenTube.YouTube.init();

            // OnRun is async void and returns to the system at its first await, so this deferral
            // keeps the task alive until Complete is called at the end.
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();
            WriteMemory();

            if (ApplicationData.Current.RoamingSettings.Values.ContainsKey("refreshToken"))
            {
                // The as cast yields null for a missing or non-string value, which leads to the
                // branch that skips sign-in.
                string refreshToken = ApplicationData.Current.RoamingSettings.Values["refreshToken"] as string;
                if (refreshToken != null)
                {
                    ApplicationData.Current.LocalSettings.Values["BackgroundTaskState"] = "Signing in";
                    myTube.Helper.Write(Tag, "Refresh token found");
                    // Any sign-in failure is caught, so tiles are still updated without a
                    // signed-in user.
                    try
                    {
                        RykenTube.UserInfo info = await RykenTube.YouTube.RefreshSignIn(refreshToken);
                        if (info != null)
                        {
                            ApplicationData.Current.LocalSettings.Values["BackgroundTaskState"] = "Signed in";
                            myTube.Helper.Write(Tag, "Signed in successfully");
                        }
                        else
                        {
                            myTube.Helper.Write(Tag, "Not signed in successfully, user info null");
                            ApplicationData.Current.LocalSettings.Values["BackgroundTaskState"] = "Not signed in successfully";
                        }
                        WriteMemory();
                    }
                    catch {
                        ApplicationData.Current.LocalSettings.Values["BackgroundTaskState"] = "Sign in failed";
                        myTube.Helper.Write(Tag, "YouTube sign-in failed");
                        WriteMemory();
                    }
                }
                else {
                    ApplicationData.Current.LocalSettings.Values["BackgroundTaskState"] = "Skipping sign in";
                    myTube.Helper.Write(Tag, "There is no refresh token, not signing in");
                    WriteMemory();
                }

                refreshToken = null;
            }


            // Every secondary tile pinned by this app is fetched up front, and totalTiles feeds
            // the progress messages.
            IReadOnlyList<SecondaryTile> allTiles = await SecondaryTile.FindAllAsync();
            totalTiles = allTiles.Count;
            GC.Collect();

            foreach (SecondaryTile tile in allTiles)
            {
                myTube.Helper.Write(Tag, "Processing tile: " + tile.TileId);
                // The pre-increment makes the first tile report as 1 of totalTiles.
                ApplicationData.Current.LocalSettings.Values["BackgroundTaskState"] = "Updating tile " + ++tileCount + " out of " + totalTiles + "tiles. " + renderTaskCount + " render tasks completed.";
                RykenTube.URLConstructor url = myTube.TileHelper.CreateTileUrlFromID(tile.TileId);
                // Tiles whose URL base is not "Typed" are still counted, but they are not updated.
                if (url.BaseAddress == "Typed")
                {
                    myTube.TileArgs args = null;

                    if (tile.Arguments != null)
                    {
                        args = new myTube.TileArgs(tile.Arguments);
                    }

                    RykenTube.TypeConstructor constructor = null;

                    // A constructor parsed from the tile's arguments wins; the URL's "Con"
                    // parameter is used only as a fallback.
                    if (args != null && args.Constructor != null)
                    {
                        constructor = args.Constructor;
                    }
                    else {
                        string conStr = url["Con"];
                        if (conStr != null)
                        {
                            constructor = RykenTube.TypeConstructor.FromString(conStr);
                        }
                    }

                    if (constructor != null)
                    {
                        try
                        {
                            // The constructed object is used only for this type check, so only
                            // video-list sources are redrawn.
                            if (constructor.Construct() is RykenTube.VideoListClient)
                            {
                                // Dropping these references lets them be collected during the long
                                // render await.
                                url = null;
                                args = null;
                                await myTube.TileHelper.UpdateSecondaryTile(constructor,
                                                                            async (el, rtb) =>
                                                                            {
                                                                                renderTaskCount++;
                                                                                ApplicationData.Current.LocalSettings.Values["BackgroundTaskState"] = "Performing render task " + renderTaskCount + " on tile " + tileCount + " out of " + totalTiles + "tiles.";
                                                                                myTube.Helper.Write("TileRender", "Preparing to render tile", 1);
                                                                                WriteMemory();
                                                                                // The cast truncates, so a 310×150 element at 0.65
                                                                                // renders as 201×97, because 201.5 becomes 201 and
                                                                                // 97.5 becomes 97.
                                                                                await rtb.RenderAsync(el, (int)(el.Width * tileSizeMult), (int)(el.Height * tileSizeMult));
                                                                                myTube.Helper.Write("TileRender", "Rendered tile image", 1);
                                                                                WriteMemory();

                                                                                return rtb;
                                                                            }, true, tile.TileId, WriteMemory, false, quality);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures are appended per tile and saved at once, so earlier errors
                            // stay recorded even if a later tile fails.
                            exceptions += ex.GetType().ToString() + "\n" + ex.Message + "\n\n" + ex.StackTrace;
                            ApplicationData.Current.LocalSettings.Values["BackgroundTaskExceptions"] = exceptions;
                        }
                    }
                }
            }


            // This records the final tile count and render count before the deferral is released.
            ApplicationData.Current.LocalSettings.Values["BackgroundTaskState"] = "Completed (" + tileCount + " tiles, " + renderTaskCount + " render tasks)";
            deferral.Complete();
        }

        void MemoryManager_AppMemoryUsageDecreased(object sender, object e)
        {
            // AppMemoryUsage is in bytes; dividing by 1048576 logs it in megabytes as a float.
            myTube.Helper.Write("MemoryManager", "Memory decreased: " + (MemoryManager.AppMemoryUsage / 1048576.0f) + " MB");
        }

        void MemoryManager_AppMemoryUsageIncreased(object sender, object e)
        {
            myTube.Helper.Write("MemoryManager", "Memory increased: " + (MemoryManager.AppMemoryUsage / 1048576.0f) + " MB");
        }
    }
}
