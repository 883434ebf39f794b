/*
 * Four tiers starting at None; the aliases WebShare and Advanced equal 1, and WebSharePlus and
 * Plus equal 2.
 */
namespace TALRAREL.Mobile.Utils {
    public enum WebshareTypes { None, Voyager, VoyagerPlus, RentCafé,
        WebShare = Voyager, WebSharePlus = VoyagerPlus, Advanced = Voyager, Plus = VoyagerPlus }
}
