/*
 * Change codes for a computer: None 0, Online 1, Offline 2, Renamed 3.
 */
namespace GalviRio.Listing {
    public enum IncNotificationCommand {
        None = 0,
        Online = 1,
        Offline = 2,
        Renamed = 3
    }
}
