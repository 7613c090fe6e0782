/*
 * Error codes: None is 0 and the others run from 2 through 5.
 */
namespace GalviRio
{
    public enum UpdateHostScriptInfoError
    {
        None = 0,
        HostDescriptionnotavailable = 2,
        NosuchActiveTokenFound,
        invalidtoken,
        host_descriptioncanotbeblank,
    }
}
