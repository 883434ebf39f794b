/*
 * Two kinds of user setting: Biometric, which is value 0, and PushNotification, which is 1.
 */
namespace TALRAREL.Mobile.Utils {
    public enum UserSettingType {
        Biometric,
        PushNotification
    }
}
