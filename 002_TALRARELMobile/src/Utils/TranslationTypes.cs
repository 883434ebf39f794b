/*
 * Choice between partial and full comparison; ComparePartial is 0, the default.
 */
namespace TALRAREL.Mobile.Utils {
    public enum TranslationTypes {
        ComparePartial,
        CompareFull,
    }
}
