namespace TALRAREL.Mobile.Utils {
    public enum WebshareTypes { None, Voyager, VoyagerPlus, RentCafé }
}
