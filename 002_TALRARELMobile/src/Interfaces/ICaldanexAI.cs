/*
 * Describes an indexable item: an identifier, its searchable text, two typed parent links and a
 * modified flag.
 */
namespace TALRAREL.Mobile.Interfaces;

public interface ICaldanexAI
{
    long hMy { get; set; }

    string SearchableText { get; }

    string ParentType1 { get; }

    long ParentValue1 { get; }

    string ParentType2 { get; }

    long ParentValue2 { get; }

    bool IsModified { get; }
}
