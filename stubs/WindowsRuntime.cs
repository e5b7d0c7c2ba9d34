// Stand-in for the Windows Runtime types the tray program uses (app service connection, ValueSet,
// Package, GlobalizationPreferences), with the packaged companion app and its earbuds standing
// behind the connection: the JSON file named by the environment variable APPSERVICE_STATE holds
// what the app knows of the earbuds (sample: stubs/appservice-state.json). While that file exists
// the app service opens and answers every message with the file's top-level values; once it is
// gone a connection that reached the app closes. Only the members the program calls are here.
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Foundation.Collections
{
    public sealed class ValueSet : global::System.Collections.Generic.Dictionary<string, object>
    {
    }
}

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        public static Package Current { get; } = new Package();
        public PackageId Id { get; } = new PackageId();
    }

    public sealed class PackageId
    {
        public string FamilyName
        {
            get { return global::System.IO.Path.GetFileNameWithoutExtension(global::System.AppDomain.CurrentDomain.FriendlyName); }
        }
    }
}

namespace Windows.System.UserProfile
{
    public static class GlobalizationPreferences
    {
        /// <summary>
        /// The user's UI culture (under Mono taken from LANG) as the one preferred language.
        /// </summary>
        public static global::System.Collections.Generic.IReadOnlyList<string> Languages
        {
            get { return new[] { global::System.Globalization.CultureInfo.CurrentUICulture.Name }; }
        }
    }
}

namespace Windows.ApplicationModel.AppService
{
    public enum AppServiceConnectionStatus
    {
        Success,
        AppNotInstalled,
        AppUnavailable,
        AppServiceUnavailable,
        Unknown
    }

    public enum AppServiceResponseStatus
    {
        Success,
        Failure
    }

    public sealed class AppServiceResponse
    {
        public AppServiceResponseStatus Status { get; internal set; }
    }

    public sealed class AppServiceRequest
    {
        public ValueSet Message { get; internal set; }
    }

    public sealed class AppServiceRequestReceivedEventArgs
    {
        public AppServiceRequest Request { get; internal set; }
    }

    public sealed class AppServiceClosedEventArgs
    {
    }

    public sealed class AppServiceConnection
    {
        public string AppServiceName { get; set; }
        public string PackageFamilyName { get; set; }

        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;
        public event TypedEventHandler<AppServiceConnection, AppServiceClosedEventArgs> ServiceClosed;

        // Set while the connection has reached the companion app; only such a connection closes.
        private bool reached;

        private static string StatePath
        {
            get { return global::System.Environment.GetEnvironmentVariable("APPSERVICE_STATE"); }
        }

        private static bool HostRunning
        {
            get { return !string.IsNullOrEmpty(StatePath) && global::System.IO.File.Exists(StatePath); }
        }

        public Task<AppServiceConnectionStatus> OpenAsync()
        {
            reached = HostRunning;
            return Task.FromResult(reached ? AppServiceConnectionStatus.Success : AppServiceConnectionStatus.AppUnavailable);
        }

        /// <summary>
        /// The companion app answers with what it knows of the earbuds, raised as RequestReceived
        /// on a thread-pool thread; without it a connection that reached it closes, once.
        /// </summary>
        public Task<AppServiceResponse> SendMessageAsync(ValueSet message)
        {
            global::System.Console.WriteLine("{0}: {1}", AppServiceName, string.Join(", ", message.Keys));
            AppServiceResponse response = new AppServiceResponse();
            if (HostRunning)
            {
                ValueSet state = new ValueSet();
                foreach (JProperty property in JObject.Parse(global::System.IO.File.ReadAllText(StatePath)).Properties())
                {
                    JValue value = property.Value as JValue;
                    state.Add(property.Name, value != null ? value.Value : property.Value);
                }
                response.Status = AppServiceResponseStatus.Success;
                reached = true;
                AppServiceRequestReceivedEventArgs args = new AppServiceRequestReceivedEventArgs { Request = new AppServiceRequest { Message = state } };
                Task.Run(() => RequestReceived?.Invoke(this, args));
            }
            else
            {
                response.Status = AppServiceResponseStatus.Failure;
                if (reached)
                {
                    reached = false;
                    Task.Run(() => ServiceClosed?.Invoke(this, new AppServiceClosedEventArgs()));
                }
            }
            return Task.FromResult(response);
        }
    }
}
