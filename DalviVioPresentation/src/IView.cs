/*
 * IView<TPresenter> gives each view a settable presenter so a presenter can attach itself;
 * IViewMain is what the main presenter and controller call back on.
 */
using DalviVio.Core;
using DalviVio.Core.Model;

namespace DalviVio.Presentation
{
    public interface IView<TPresenter>
    {
        TPresenter Presenter { get; set; }
    }

    public interface IViewMain : IView<IViewMainPresenter>
    {
        void ServerStatusChanged(bool connected);

        void ResetTabs();

        void PushScValue(string simvar, string unit, double value);

        void Connect(IApplicationController appController);

        bool IsConnected();

        void SimconnectStatusChanged(bool connected);

        void ShutdownDalviVio();

        /// <summary>
        /// Unlike TeleportAircraft, heading here is required.
        /// </summary>
        void Teleport(double lat, double lon, double alt, bool agl, double heading);
    }
}
