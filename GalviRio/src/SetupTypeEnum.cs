/*
 * Setup kinds: FullSuite 0, ViewerOnly 1, RegularHost 2, Normal 3.
 */
namespace GalviRio {
    public enum SetupTypeEnum {
        FullSuite = 0,
        ViewerOnly,
        RegularHost,
        Normal
    }
}
