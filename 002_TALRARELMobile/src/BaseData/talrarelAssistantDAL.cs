/*
 * Keeps a local SQLite store of assistant data: a searchable text index built from other local
 * tables, and keyword, action, translation and question-step tables pulled from a web service.
 * Crawl goes through the classes returned by Util.GetAllClassesInAssembly for ICaldanexAIDAL. It
 * asks each one for its index data, upserts AIIndex rows keyed by object type and hMy, and then
 * clears IsModified in the source table. GetAIData creates the tables and runs the sync methods
 * one after another; each reads a per-method last sync date, sends it with the app name, upserts
 * the returned rows by hMy and stores the newest LastModifiedDate seen. The Get methods are
 * lookups over these tables, and several use INSTR so that a stored word counts as a hit when it
 * appears inside the query text.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.BaseApp;

namespace TALRAREL.Mobile.BaseData
{
    /// <summary>
    /// Relies on Database, Table, CreateTable and Save from talrarelBaseDAL; CreateTables is the
    /// override hook that registers this class's tables.
    /// </summary>
    internal class talrarelAssistantDAL : talrarelBaseDAL
    {
        /// <summary>
        /// Registers the seven tables that the sync methods write and the lookups read; GetAIData
        /// calls it first so the upserts have tables to land in.
        /// </summary>
        protected override void CreateTables()
        {
            CreateTable<AIIndex>();
            CreateTable<AIKeywordIndex>();
            CreateTable<AIActionIndex>();
            CreateTable<AIActionMaster>();
            CreateTable<AIActionData>();
            CreateTable<AIActionDataKeywords>();
            CreateTable<AITranslation>();
        }
        /// <summary>
        /// Rebuilds AIIndex entries only for source rows flagged IsModified, then clears the flag
        /// so the same row is not indexed again until its source marks it modified once more.
        /// </summary>
        public void Crawl()
        {
            string CommandLine = "";
            try
            {
                // With no open database there is nothing to index or update, so the method returns
                // without doing any work.
                if (Database == null) return;

                foreach (TypeInfo oType in Util.GetAllClassesInAssembly(typeof(ICaldanexAIDAL)))
                {
                    // The type is resolved by its assembly-qualified name with throwOnError set,
                    // so an unresolved type throws into the outer catch and ends the whole crawl,
                    // not just that class.
                    object dalObject = Activator.CreateInstance(Type.GetType(oType.AssemblyQualifiedName, true));
                    if (dalObject == null) continue;

                    // Overwritten for each item with the item's runtime class name, which serves
                    // both as the AIIndex ObjectType and as the table name in the UPDATE below.
                    string sTable = "";
                    foreach (ICaldanexAI data in ((ICaldanexAIDAL)dalObject).GetIndexData())
                    {
                        sTable = data.GetType().Name;
                        // Unmodified items are skipped completely, so their index row and flag are
                        // left as they are.
                        if (!data.IsModified) continue;

                        // Matches case-insensitively on type name and exactly on hMy; for example,
                        // type "Customer" with hMy 42 finds a row stored as "customer" and 42.
                        AIIndex oAI = Table<AIIndex>().Where(x => (x.ObjectType.ToLower() == sTable.ToLower() &&
                                                                   x.hMy == data.hMy)
                                                        ).FirstOrDefault();
                        // An existing row is refreshed even when the new text is blank, which
                        // leaves it with an empty Description; only the creation of a new row
                        // requires non-blank text.
                        if (oAI != null)
                        {
                            oAI.Description = data.SearchableText.Trim();
                            oAI.ParentType1 = data.ParentType1;
                            oAI.ParentValue1 = data.ParentValue1;
                            oAI.ParentType2 = data.ParentType2;
                            oAI.ParentValue2 = data.ParentValue2;

                            Save(oAI);
                        }
                        else if (!string.IsNullOrWhiteSpace(data.SearchableText))
                        {
                            // A new item with blank SearchableText gets no index row, but it still
                            // falls through to the flag reset below.
                            AIIndex aiIndex = new AIIndex();
                            aiIndex.hMy = data.hMy;
                            aiIndex.ObjectType = sTable;
                            aiIndex.Description = data.SearchableText.Trim();
                            aiIndex.ParentType1 = data.ParentType1;
                            aiIndex.ParentValue1 = data.ParentValue1;
                            aiIndex.ParentType2 = data.ParentType2;
                            aiIndex.ParentValue2 = data.ParentValue2;

                            Save(aiIndex);
                        }

                        // Runs after the index step whether or not a row was saved. It assumes the
                        // table is named after the class and has IsModified and hMy columns. If an
                        // exception occurs midway, items already processed stay cleared and the
                        // rest keep their flag for the next crawl.
                        CommandLine = "UPDATE " + sTable + " SET IsModified = 0 WHERE hMy = " + data.hMy.ToString();
                        Database.Execute(CommandLine);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and Crawl returns normally to its caller.
                talrarelDatabaseLogging.SaveLog(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        /// <summary>
        /// Each sync catches and logs its own exceptions, so one failed step does not stop the
        /// later ones. SyncAIRecords runs last so that its deletions apply after all the upserts.
        /// </summary>
        public async Task GetAIData()
        {
            CreateTables();
            await SyncAITranslation();
            await SyncAIActions();
            await SyncAIActionObjects();
            await SyncAIActionKeywords();
            await SyncAIActionData();
            await SyncAIActionDataKeywords();
            await SyncAIRecords();
        }
        public List<AIIndex> GetAIIndex()
        {
            return Table<AIIndex>().ToList();
        }
        /// <summary>
        /// Lowercases the input and removes its spaces and apostrophes, then compares it with each
        /// Description lowercased and stripped of spaces. A row matches when its whole compacted
        /// description occurs inside the compacted query. For example, "Show John Smith" becomes
        /// "showjohnsmith", and the description "John Smith" becomes "johnsmith"; INSTR returns 5,
        /// so the row is returned.
        /// </summary>
        public List<AIIndex> GetAIIndex(string text)
        {
            text = text.Replace(" ", "").ToLower();
            text = text.Replace("'", "");

            // The ? placeholder is bound to the prepared input text, so the query text is passed
            // as a parameter rather than spliced into the SQL.
            string CommandLine = "SELECT * FROM AIIndex WHERE INSTR(?, lower(replace(Description, ' ', ''))) > 0";

            return Database.Query<AIIndex>(CommandLine, text);
        }

        public List<AIIndex> GetAIIndexWhere(string whereClause)
        {

            // The caller's clause is appended after WHERE and lowercased in full, so any quoted
            // literal in it is compared in lowercase too.
            string CommandLine = "SELECT * FROM AIIndex WHERE " + whereClause.ToLower();

            return Database.Query<AIIndex>(CommandLine);
        }
        /// <summary>
        /// Phase 0 requires the whole lowercased text to equal a keyword. Any other phase matches
        /// keywords of that phase that occur anywhere in the text. For example, text "Create Order"
        /// with phase 1 and keyword "order" gives INSTR 8, so that keyword's Action is returned.
        /// </summary>
        public List<string> GetAIActionFromKeyword(string text, int phase)
        {
            string CommandLine = "";
            if (phase == 0)
            {
                CommandLine = "SELECT * FROM AIKeywordIndex WHERE lower(Keyword) = ? And Phase = 0 ";
            }
            else
            {
                CommandLine = "SELECT * FROM AIKeywordIndex WHERE INSTR(?, lower(Keyword)) > 0 And Phase = " + phase.ToString();
            }
            // Only the Action values are kept, with duplicates removed, because several keywords
            // can point to the same action.
            return Database.Query<AIKeywordIndex>(CommandLine, text.ToLower()).Select(x => x.Action).Distinct().ToList<string>();
        }

        /// <summary>
        /// ComparePartial returns TranslationType 0 rows whose Word occurs inside the text. Any
        /// other enum value returns TranslationType 1 rows whose Word equals the whole lowercased
        /// text.
        /// </summary>
        public List<AITranslation> GetAITranslations(string text, TranslationTypes tType = TranslationTypes.ComparePartial)
        {
            string CommandLine = "";
            if (tType == TranslationTypes.ComparePartial)
            {
                CommandLine = "SELECT * FROM AITranslation WHERE INSTR(?, lower(Word)) > 0 and TranslationType = 0 ";
            }
            else
            {
                CommandLine = "SELECT * FROM AITranslation WHERE lower(Word) = ? and TranslationType = 1 ";
            }

            return Database.Query<AITranslation>(CommandLine, text.ToLower());
        }
        /// <summary>
        /// Returns the translation with the given hMy, or null when none is stored;
        /// SyncAITranslation uses this to decide between update and insert.
        /// </summary>
        public AITranslation GetAITranslation(long hMy)
        {
            return Table<AITranslation>().Where(x => x.hMy == hMy).FirstOrDefault();
        }
        /// <summary>
        /// Collects the actions mapped to each object type name, matched case-insensitively.
        /// Results are concatenated in input order without removing duplicates, so two types
        /// sharing an action yield it twice. An empty input list gives an empty result.
        /// </summary>
        public List<string> GetAIActionFromObject(List<string> listObjects)
        {
            List<string> actions = new List<string>();
            foreach (string item in listObjects)
            {
                List<string> temp = Table<AIActionIndex>().Where(x => (x.OType.ToLower() == item.ToLower())).Select(y => y.AIAction).ToList();
                actions.AddRange(temp);
            }
            return actions;
        }
        /// <summary>
        /// Case-insensitive lookup by action name that returns the first match or null.
        /// </summary>
        public AIActionMaster GetAIAction(string action)
        {
            return Table<AIActionMaster>().Where(x => x.Action.ToLower() == action.ToLower()).FirstOrDefault();
        }
        public List<AIActionMaster> GetAIAction()
        {
            return Table<AIActionMaster>().ToList();
        }
        /// <summary>
        /// Blank or null text returns every action name; otherwise it returns actions whose
        /// lowercased name occurs inside the lowercased text.
        /// </summary>
        public List<string> GetAIActionList(string text = "")
        {
            if (string.IsNullOrWhiteSpace(text)) return Table<AIActionMaster>().Select(x => x.Action).ToList();


            string CommandLine = "SELECT * FROM AIActionMaster WHERE INSTR(?, lower(Action)) > 0 ";
            return Database.Query<AIActionMaster>(CommandLine, text.ToLower()).Select(x => x.Action).ToList();
        }
        public List<AIActionIndex> GetAIActionIndex()
        {
            return Table<AIActionIndex>().ToList();
        }
        public List<AIKeywordIndex> GetAIKeywordIndex()
        {
            return Table<AIKeywordIndex>().ToList();
        }
        public List<AIActionData> GetAIActionData()
        {
            return Table<AIActionData>().ToList();
        }
        /// <summary>
        /// Steps for one action, matched case-insensitively and ordered by the Sequence value that
        /// SyncAIActionData stores.
        /// </summary>
        public List<AIActionData> GetAIActionData(string action)
        {
            return Table<AIActionData>().Where(x => x.Action.ToLower() == action.ToLower()).OrderBy(x => x.Sequence).ToList();
        }
        /// <summary>
        /// Returns the keyword rows whose ActionData field equals hAction, the value
        /// SyncAIActionDataKeywords parses from the server's ActionData column.
        /// </summary>
        public List<AIActionDataKeywords> GetAIActionDataKeywords(long hAction)
        {
            return Table<AIActionDataKeywords>().Where(x => x.ActionData == hAction).ToList();
        }
        public List<AIActionDataKeywords> GetAIActionDataKeywords()
        {
            return Table<AIActionDataKeywords>().ToList();
        }
        /// <summary>
        /// The first of the incremental syncs, all built on one pattern: read the watermark,
        /// request rows changed since then, upsert each row by hMy, and store the newest
        /// LastModifiedDate as the next watermark.
        /// </summary>
        public async Task SyncAITranslation()
        {
            try
            {
                talrarelSyncMasterDAL dalSyncMaster = new talrarelSyncMasterDAL();
                talrarelWebAPIService<List<Dictionary<string, string>>> oWS = new talrarelWebAPIService<List<Dictionary<string, string>>>("talrarelAIService", "GetAITranslation", 0);
                // The watermark is keyed by the method name, so each sync keeps its own date
                // independently of the others.
                DateTime lastSyncDate = dalSyncMaster.GetLastSyncDate(oWS.MethodName);

                Dictionary<string, string> oParameter = new Dictionary<string, string>();
                oParameter.Add("AppName", talrarelConfigurations.AppName.Trim());
                // DateTime.ToString uses the current culture's format, so the server receives the
                // date in whatever format the device is set to.
                oParameter.Add("LastSyncDate", lastSyncDate.ToString());

                talrarelWebResponse<List<Dictionary<string, string>>> webResponse = await oWS.SendWebRequestAsync(oParameter);
                if (webResponse.IsSuccess)
                {
                    List<Dictionary<string, string>> items = webResponse.Response;
                    // An empty result leaves the stored watermark unchanged, so the next call asks
                    // from the same date again.
                    if (items.Count > 0)
                    {
                        // The date is reset to a fixed early value so the loop computes the
                        // maximum LastModifiedDate in this batch; for example, rows stamped T1 and
                        // a later T2 leave T2 as the new watermark.
                        lastSyncDate = new DateTime(2001, 1, 1);
                        foreach (Dictionary<string, string> itemAIHelper in items)
                        {
                            // A missing key or a non-numeric hMy throws into the catch. Rows saved
                            // before that point stay saved, but the watermark is not advanced, so
                            // they are fetched again on the next run.
                            AITranslation oAITranslation = GetAITranslation(long.Parse(itemAIHelper["hMy"]));
                            if (oAITranslation == null) oAITranslation = new AITranslation();

                            oAITranslation.hMy = Convert.ToInt64(itemAIHelper["hMy"]);
                            oAITranslation.Word = itemAIHelper["Word"];
                            oAITranslation.TranslateTo = itemAIHelper["TranslateTo"];
                            oAITranslation.TranslationType = int.Parse(itemAIHelper["TranslationType"]);
                            oAITranslation.ModifiedOn = Convert.ToDateTime(itemAIHelper["LastModifiedDate"]);
                            // Both local timestamps take the server's LastModifiedDate, so they
                            // reflect when the server changed the row, not when it was received.
                            oAITranslation.ServerTimeStamp = Convert.ToDateTime(itemAIHelper["LastModifiedDate"]);

                            if (lastSyncDate < Convert.ToDateTime(itemAIHelper["LastModifiedDate"]))
                                lastSyncDate = Convert.ToDateTime(itemAIHelper["LastModifiedDate"]);
                            Save(oAITranslation);
                        }

                        // Stored only after every row in the batch has been saved, so a partial
                        // failure never moves the watermark forward.
                        dalSyncMaster.SetLastSyncDate(oWS.MethodName, lastSyncDate);

                    }

                }

            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.SaveLog(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }
        /// <summary>
        /// Same incremental pattern for the GetAIActions call, upserting AIActionMaster rows with
        /// their Action name and Icon.
        /// </summary>
        public async Task SyncAIActions()
        {
            try
            {
                talrarelSyncMasterDAL dalSyncMaster = new talrarelSyncMasterDAL();
                talrarelWebAPIService<List<Dictionary<string, string>>> oWS = new talrarelWebAPIService<List<Dictionary<string, string>>>("talrarelAIService", "GetAIActions", 0);

                DateTime lastSyncDate = dalSyncMaster.GetLastSyncDate(oWS.MethodName);

                Dictionary<string, string> oParameter = new Dictionary<string, string>();
                oParameter.Add("AppName", talrarelConfigurations.AppName.Trim());
                oParameter.Add("LastSyncDate", lastSyncDate.ToString());

                talrarelWebResponse<List<Dictionary<string, string>>> webResponse = await oWS.SendWebRequestAsync(oParameter);
                if (webResponse.IsSuccess)
                {
                    List<Dictionary<string, string>> items = webResponse.Response;
                    if (items.Count > 0)
                    {
                        lastSyncDate = new DateTime(2001, 1, 1);
                        foreach (Dictionary<string, string> itemActionMaster in items)
                        {
                            // GetAIAction() loads the whole table for each incoming item before
                            // filtering, so the work grows with table size times batch size.
                            AIActionMaster oActionMaster = GetAIAction().Where(x => x.hMy == long.Parse(itemActionMaster["hMy"])).FirstOrDefault();
                            if (oActionMaster == null) oActionMaster = new AIActionMaster();

                            oActionMaster.hMy = Convert.ToInt64(itemActionMaster["hMy"]);
                            oActionMaster.Action = itemActionMaster["Action"];
                            oActionMaster.Icon = itemActionMaster["Icon"];
                            oActionMaster.ModifiedOn = Convert.ToDateTime(itemActionMaster["LastModifiedDate"]);
                            oActionMaster.ServerTimeStamp = Convert.ToDateTime(itemActionMaster["LastModifiedDate"]);

                            if (lastSyncDate < Convert.ToDateTime(itemActionMaster["LastModifiedDate"]))
                                lastSyncDate = Convert.ToDateTime(itemActionMaster["LastModifiedDate"]);
                            Save(oActionMaster);
                        }

                        dalSyncMaster.SetLastSyncDate(oWS.MethodName, lastSyncDate);

                    }

                }

            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.SaveLog(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }
        /// <summary>
        /// Same pattern for GetAIActionObjects, mapping the server's Action and ObjectType columns
        /// to AIAction and OType, which GetAIActionFromObject reads.
        /// </summary>
        public async Task SyncAIActionObjects()
        {
            try
            {
                talrarelSyncMasterDAL dalSyncMaster = new talrarelSyncMasterDAL();
                talrarelWebAPIService<List<Dictionary<string, string>>> oWS = new talrarelWebAPIService<List<Dictionary<string, string>>>("talrarelAIService", "GetAIActionObjects", 0);

                DateTime lastSyncDate = dalSyncMaster.GetLastSyncDate(oWS.MethodName);

                Dictionary<string, string> oParameter = new Dictionary<string, string>();
                oParameter.Add("AppName", talrarelConfigurations.AppName.Trim());
                oParameter.Add("LastSyncDate", lastSyncDate.ToString());

                talrarelWebResponse<List<Dictionary<string, string>>> webResponse = await oWS.SendWebRequestAsync(oParameter);
                if (webResponse.IsSuccess)
                {
                    List<Dictionary<string, string>> items = webResponse.Response;
                    if (items.Count > 0)
                    {
                        lastSyncDate = new DateTime(2001, 1, 1);
                        foreach (Dictionary<string, string> itemActionObject in items)
                        {
                            // Like the other syncs, this loads the full AIActionIndex table for
                            // each item and then filters it in memory by hMy.
                            AIActionIndex oActionIndex = GetAIActionIndex().Where(x => x.hMy == long.Parse(itemActionObject["hMy"])).FirstOrDefault();
                            if (oActionIndex == null) oActionIndex = new AIActionIndex();

                            oActionIndex.hMy = Convert.ToInt64(itemActionObject["hMy"]);
                            oActionIndex.AIAction = itemActionObject["Action"];
                            oActionIndex.OType = itemActionObject["ObjectType"];
                            oActionIndex.ModifiedOn = Convert.ToDateTime(itemActionObject["LastModifiedDate"]);
                            oActionIndex.ServerTimeStamp = Convert.ToDateTime(itemActionObject["LastModifiedDate"]);

                            if (lastSyncDate < Convert.ToDateTime(itemActionObject["LastModifiedDate"]))
                                lastSyncDate = Convert.ToDateTime(itemActionObject["LastModifiedDate"]);
                            Save(oActionIndex);
                        }

                        dalSyncMaster.SetLastSyncDate(oWS.MethodName, lastSyncDate);

                    }

                }
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.SaveLog(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }
        /// <summary>
        /// Same pattern for GetAIActionKeywords. Phase is parsed as an integer because
        /// GetAIActionFromKeyword uses it to choose between exact and contained matching.
        /// </summary>
        public async Task SyncAIActionKeywords()
        {
            try
            {
                talrarelSyncMasterDAL dalSyncMaster = new talrarelSyncMasterDAL();
                talrarelWebAPIService<List<Dictionary<string, string>>> oWS = new talrarelWebAPIService<List<Dictionary<string, string>>>("talrarelAIService", "GetAIActionKeywords", 0);

                DateTime lastSyncDate = dalSyncMaster.GetLastSyncDate(oWS.MethodName);

                Dictionary<string, string> oParameter = new Dictionary<string, string>();
                oParameter.Add("AppName", talrarelConfigurations.AppName.Trim());
                oParameter.Add("LastSyncDate", lastSyncDate.ToString());

                talrarelWebResponse<List<Dictionary<string, string>>> webResponse = await oWS.SendWebRequestAsync(oParameter);
                if (webResponse.IsSuccess)
                {
                    List<Dictionary<string, string>> items = webResponse.Response;
                    if (items.Count > 0)
                    {
                        lastSyncDate = new DateTime(2001, 1, 1);
                        foreach (Dictionary<string, string> itemActionKeyword in items)
                        {
                            AIKeywordIndex oActionKeyword = GetAIKeywordIndex().Where(x => x.hMy == long.Parse(itemActionKeyword["hMy"])).FirstOrDefault();
                            if (oActionKeyword == null) oActionKeyword = new AIKeywordIndex();

                            oActionKeyword.hMy = Convert.ToInt64(itemActionKeyword["hMy"]);
                            oActionKeyword.Action = itemActionKeyword["Action"];
                            oActionKeyword.Keyword = itemActionKeyword["Keyword"];
                            oActionKeyword.Phase = int.Parse(itemActionKeyword["Phase"]);
                            oActionKeyword.ModifiedOn = Convert.ToDateTime(itemActionKeyword["LastModifiedDate"]);
                            oActionKeyword.ServerTimeStamp = Convert.ToDateTime(itemActionKeyword["LastModifiedDate"]);

                            if (lastSyncDate < Convert.ToDateTime(itemActionKeyword["LastModifiedDate"]))
                                lastSyncDate = Convert.ToDateTime(itemActionKeyword["LastModifiedDate"]);
                            Save(oActionKeyword);
                        }

                        dalSyncMaster.SetLastSyncDate(oWS.MethodName, lastSyncDate);

                    }

                }
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.SaveLog(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }
        /// <summary>
        /// Same pattern for GetAIActionData, storing per-action questions with their expected
        /// answer, column name, condition, required flag and order.
        /// </summary>
        public async Task SyncAIActionData()
        {
            try
            {
                talrarelSyncMasterDAL dalSyncMaster = new talrarelSyncMasterDAL();
                talrarelWebAPIService<List<Dictionary<string, string>>> oWS = new talrarelWebAPIService<List<Dictionary<string, string>>>("talrarelAIService", "GetAIActionData", 0);

                DateTime lastSyncDate = dalSyncMaster.GetLastSyncDate(oWS.MethodName);

                Dictionary<string, string> oParameter = new Dictionary<string, string>();
                oParameter.Add("AppName", talrarelConfigurations.AppName.Trim());
                oParameter.Add("LastSyncDate", lastSyncDate.ToString());

                talrarelWebResponse<List<Dictionary<string, string>>> webResponse = await oWS.SendWebRequestAsync(oParameter);
                if (webResponse.IsSuccess)
                {
                    List<Dictionary<string, string>> items = webResponse.Response;
                    if (items.Count > 0)
                    {
                        lastSyncDate = new DateTime(2001, 1, 1);
                        foreach (Dictionary<string, string> itemActionData in items)
                        {
                            AIActionData oActionData = GetAIActionData().Where(x => x.hMy == long.Parse(itemActionData["hMy"])).FirstOrDefault();
                            if (oActionData == null) oActionData = new AIActionData();

                            oActionData.hMy = Convert.ToInt64(itemActionData["hMy"]);
                            oActionData.Action = itemActionData["Action"];
                            oActionData.Question = itemActionData["Question"];
                            oActionData.ExpectedAnswer = itemActionData["ExpectedAnswer"];
                            oActionData.ColumnName = itemActionData["ColumnName"];
                            oActionData.Condition = itemActionData["Condition"];
                            // bool.Parse accepts only "True" or "False" (in any letter case), so a
                            // value such as "1" throws and stops the rest of the batch without
                            // moving the watermark.
                            oActionData.IsRequired = bool.Parse(itemActionData["IsRequired"]);
                            // Sequence is what GetAIActionData(action) orders by, so it sets the
                            // order in which steps are presented.
                            oActionData.Sequence = int.Parse(itemActionData["Sequence"]);
                            oActionData.ModifiedOn = Convert.ToDateTime(itemActionData["LastModifiedDate"]);
                            oActionData.ServerTimeStamp = Convert.ToDateTime(itemActionData["LastModifiedDate"]);

                            if (lastSyncDate < Convert.ToDateTime(itemActionData["LastModifiedDate"]))
                                lastSyncDate = Convert.ToDateTime(itemActionData["LastModifiedDate"]);
                            Save(oActionData);
                        }

                        dalSyncMaster.SetLastSyncDate(oWS.MethodName, lastSyncDate);

                    }

                }
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.SaveLog(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }
        /// <summary>
        /// Same pattern for GetAIActionDataKeywords, storing keyword text linked to an action-data
        /// row.
        /// </summary>
        public async Task SyncAIActionDataKeywords()
        {
            try
            {
                talrarelSyncMasterDAL dalSyncMaster = new talrarelSyncMasterDAL();
                talrarelWebAPIService<List<Dictionary<string, string>>> oWS = new talrarelWebAPIService<List<Dictionary<string, string>>>("talrarelAIService", "GetAIActionDataKeywords", 0);

                DateTime lastSyncDate = dalSyncMaster.GetLastSyncDate(oWS.MethodName);

                Dictionary<string, string> oParameter = new Dictionary<string, string>();
                oParameter.Add("AppName", talrarelConfigurations.AppName.Trim());
                oParameter.Add("LastSyncDate", lastSyncDate.ToString());

                talrarelWebResponse<List<Dictionary<string, string>>> webResponse = await oWS.SendWebRequestAsync(oParameter);
                if (webResponse.IsSuccess)
                {
                    List<Dictionary<string, string>> items = webResponse.Response;
                    if (items.Count > 0)
                    {
                        lastSyncDate = new DateTime(2001, 1, 1);

                        foreach (Dictionary<string, string> itemActionDataKeywords in items)
                        {
                            AIActionDataKeywords oActionDataKeywords = GetAIActionDataKeywords().Where(x => x.hMy == long.Parse(itemActionDataKeywords["hMy"])).FirstOrDefault();
                            if (oActionDataKeywords == null) oActionDataKeywords = new AIActionDataKeywords();

                            oActionDataKeywords.hMy = Convert.ToInt64(itemActionDataKeywords["hMy"]);
                            // Parsed as a long so that GetAIActionDataKeywords(hAction) can filter
                            // on it with an exact numeric comparison.
                            oActionDataKeywords.ActionData =  long.Parse(itemActionDataKeywords["ActionData"]);
                            oActionDataKeywords.Keywords = itemActionDataKeywords["Keywords"];
                            oActionDataKeywords.ModifiedOn = Convert.ToDateTime(itemActionDataKeywords["LastModifiedDate"]);
                            oActionDataKeywords.ServerTimeStamp = Convert.ToDateTime(itemActionDataKeywords["LastModifiedDate"]);

                            if (lastSyncDate < Convert.ToDateTime(itemActionDataKeywords["LastModifiedDate"]))
                                lastSyncDate = Convert.ToDateTime(itemActionDataKeywords["LastModifiedDate"]);

                            Save(oActionDataKeywords);
                        }

                        dalSyncMaster.SetLastSyncDate(oWS.MethodName, lastSyncDate);

                    }

                }

            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.SaveLog(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        } 
        /// <summary>
        /// Prunes local tables to the server's current set. It sends no parameters and keeps no
        /// watermark, so every call processes the full list. Each returned item names a table and a
        /// comma-separated list of hMy values to keep.
        /// </summary>
        public async Task SyncAIRecords()
        {
            try
            {
                talrarelWebAPIService<List<Dictionary<string, string>>> oWS = new talrarelWebAPIService<List<Dictionary<string, string>>>("talrarelAIService", "GetAIRecords", 0);

                Dictionary<string, string> oParameter = new Dictionary<string, string>();

                talrarelWebResponse<List<Dictionary<string, string>>> webResponse = await oWS.SendWebRequestAsync(oParameter);
                if (webResponse.IsSuccess)
                {
                    List<Dictionary<string, string>> items = webResponse.Response;
                    if (items.Count > 0)
                    {
                        foreach (Dictionary<string, string> itemAIHelper in items)
                        {
                            // Both values are placed directly into the SQL text. For example,
                            // TableName "AITranslation" with hMys "3,7" deletes every
                            // AITranslation row except hMy 3 and 7.
                            string CommandLine = "DELETE FROM " + itemAIHelper["TableName"] + " WHERE hMy NOT IN (" + itemAIHelper["hMys"] + ")";
                            // Statements run one per item; if one throws, the remaining tables are
                            // not pruned during this call.
                            Database.Execute(CommandLine);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // As in the other syncs, only the exception message is logged, and GetAIData
                // continues normally after this method returns.
                talrarelDatabaseLogging.SaveLog(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

    }



}
