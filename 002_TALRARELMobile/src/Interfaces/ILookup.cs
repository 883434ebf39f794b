/*
 * Lookup entry made of an identifier, header and detail texts, image bytes and initials.
 */
namespace TALRAREL.Mobile.Interfaces;

public interface ILookup
{
    long hMy { get; set; }

    string LookupHeader { get; }
    string LookupDetail { get; }

    byte[] ImageInBytes { get; set; }

    string Initials { get; set; }
}
