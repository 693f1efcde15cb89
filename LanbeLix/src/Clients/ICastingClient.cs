/*
 * Declares an asynchronous contract for discovering casting devices, loading media onto one,
 * controlling its playback and reading its transport info.
 */
using LanbeLix.Devices;
using System;
using System.Threading;
using System.Threading.Tasks;
using static System.Diagnostics.Debug;

namespace LanbeLix.Clients
{
    public interface ICastingClient
    {
        /// <summary>
        /// Only discovery takes a cancellation token; other calls target one device.
        /// </summary>
        Task<CastingDevice[]> GetAvailableDevices(CancellationToken cancelToken);
        Task<Boolean> SetMedia(MediaInfo mediaInfo, CastingDevice device);
        Task<Boolean> Play(CastingDevice device);
        Task<Boolean> Pause(CastingDevice device);
        Task<Boolean> Stop(CastingDevice device);
        Task<TransportInfo> GetTransportInfo(CastingDevice device);
    }
}
