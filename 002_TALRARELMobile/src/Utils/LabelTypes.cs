/*
 * Twelve roles a text label can take, from page and section titles down to tiny text; Default is
 * value 0.
 */
namespace TALRAREL.Mobile.Utils {
    public enum LabelTypes {
        Default,
        Caption,
        PageTitle,
        PageSubTitle,
        SectionTitle,
        SectionSubTitle,
        ItemTitle,
        ItemSubTitle,
        Heading,
        SmallText,
        TinyText,
        LargeText
    }
}
