/*
 * Tone choices for an icon; SingleTone is the default value 0.
 */
namespace TALRAREL.Mobile.Utils {
    public enum IconType {
        SingleTone,
        DuoTone,
        MultiTone
    }
}
