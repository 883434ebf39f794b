/*
 * Seven plain data classes, each inheriting the ID primary key, change flags, code, description
 * and timestamp fields from talrarelBaseModel. None holds logic, so their storage behaviour comes
 * only from the base class and its SQLite attributes. Related records are linked only by plain
 * values, and nothing here enforces those links.
 */
using System;

namespace TALRAREL.Mobile.Models
{
    public class AIActionData : talrarelBaseModel
    {
        public int Sequence { get; set; }
        public string Action { get; set; }
        public string Question { get; set; }
        public string ExpectedAnswer { get; set; }
        public bool IsRequired { get; set; }
        public string ColumnName { get; set; }
        public string Condition { get; set; }
    }

    public class AIActionDataKeywords : talrarelBaseModel
    {
        /// <summary>
        /// Held as a long, the same type as the base ID, rather than a string; no foreign key is
        /// declared for it.
        /// </summary>
        public long ActionData { get; set; }
        public string Keywords { get; set; }
    }

    public class AIActionIndex : talrarelBaseModel
    {
        public string OType { get; set; }
        public string AIAction { get; set; }
    }

    public class AIActionMaster : talrarelBaseModel
    {
        public string Action { get; set; }
        public string Icon { get; set; }
    }

    public class AIIndex : talrarelBaseModel
    {
        public string ObjectType { get; set; }
        public string ParentType1 { get; set; }
        /// <summary>
        /// Each parent slot has both a numeric and a string value, and nothing here requires either
        /// one to be filled.
        /// </summary>
        public long ParentValue1 { get; set; }
        public string ParentValueString1 { get; set; }
        public string ParentType2 { get; set; }
        public long ParentValue2 { get; set; }
        public string ParentValueString2 { get; set; }
    }

    public class AIKeywordIndex : talrarelBaseModel
    {
        public string Keyword { get; set; }
        public string Action { get; set; }
        public int Phase { get; set; }
    }

    public class AITranslation : talrarelBaseModel
    {
        public string Word { get; set; }
        public string TranslateTo { get; set; }
        public int TranslationType { get; set; }
    }

}
