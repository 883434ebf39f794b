/*
 * Three login choices; an unset value reads as None, which is 0.
 */
namespace TALRAREL.Mobile.Utils {
    public enum LoginOptions {
        None,
        RememberPassword,
        RememberPasswordAndAutoLogin
    }
}
