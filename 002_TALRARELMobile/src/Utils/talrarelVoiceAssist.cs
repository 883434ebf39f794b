/*
 * Runs a question-and-answer session that turns a typed or spoken request into one chosen action
 * and a set of column answers. SetInput is the entry point. When no session is active, it
 * translates the text, looks up indexed objects named in it, swaps their descriptions for type
 * tokens and searches for matching actions over widening phases. Otherwise it sends the text to
 * the pending question or to the pending choice of action. Once an action is fixed,
 * SetCurrentAction loads its questions and pre-fills object answers, and ProcessNextQuestion walks
 * the pending questions, raising PromptUserForInput, GetCustomInput, PromptUserWithActions or
 * SessionEnd so the caller can supply the next input. All progress lives in instance fields
 * (SessionState, currentSequence, the action data list, the last prompt arguments), so each
 * event's reply must come back through SetInput on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Utils
{
    public class talrarelVoiceAssist
    {
        internal bool isAssistant { get; set; } = false;
        /// <summary>
        /// Raised when several candidate actions exist, or when the user's choice matched none of
        /// them; the handler shows ListOfActions, and the chosen action name comes back through
        /// SetInput.
        /// </summary>
        public event EventHandler<PromptUserActionsEventArgs> PromptUserWithActions;
        /// <summary>
        /// Raised when a question still needs an answer; carries the live question plus the indexed
        /// objects of the expected type, with parent descriptions filled in by GetParents.
        /// </summary>
        public event EventHandler<DataCollectionEventArgs> PromptUserForInput;
        /// <summary>
        /// Raised when the user ends the session, when no action is found, or when every question
        /// is done; only the completed case fills SessionData.
        /// </summary>
        public event EventHandler<SessionEventArgs> SessionEnd;
        /// <summary>
        /// Raised with null arguments each time a question is marked COMPLETED, including
        /// completions made as a side effect of resolving a parent object.
        /// </summary>
        public event EventHandler OnInputCompleted;
        /// <summary>
        /// Raised instead of PromptUserForInput when a question expects "custom" and its keywords
        /// gave no answer; processing stops until the next SetInput.
        /// </summary>
        public event EventHandler GetCustomInput;
        /// <summary>
        /// Index entries found for the request text; they drive tokenizing, object answers, name
        /// extraction and the phase-4 action search.
        /// </summary>
        public List<AIIndex> AllObjectsCollection;
        /// <summary>
        /// One entry per question of the current action; SetCurrentAction clears and refills it, so
        /// answers never carry over between actions.
        /// </summary>
        public List<ai_ActionData> AllActionDataCollection = new List<ai_ActionData>();
        /// <summary>
        /// Lowercased translated request in which each found object's description is replaced by
        /// ~ObjectType~; keyword action searches run against it.
        /// </summary>
        private string OriginalTEXTTokenized = "";
        /// <summary>
        /// OriginalTEXT keeps the request with apostrophes removed, and OriginalTEXTTranslated the
        /// same text after TranslateText; keyword patterns are matched against the translated form.
        /// </summary>
        public string OriginalTEXTTranslated = "";
        public string OriginalTEXT = "";

        /// <summary>
        /// Decides whether SetInput starts a new request or treats the text as a reply to the
        /// pending prompt.
        /// </summary>
        public SessionStates SessionState;
        /// <summary>
        /// Last DataCollectionEventArgs raised; GetObjectID falls back to its Objects when the list
        /// it searches holds nothing of the requested type.
        /// </summary>
        private DataCollectionEventArgs ua;
        private talrarelAssistantDAL dalAI;
        private string currentAction = "";

        public int CurrentSequence { get { return currentSequence; } }
        public string CurrentAction { get { return currentAction; } }
        private PromptUserActionsEventArgs listofActions;
        /// <summary>
        /// Sequence of the question last prompted; SetInput uses it to find which question an
        /// incoming answer belongs to.
        /// </summary>
        private int currentSequence = 0;

        /// <summary>
        /// Passes hMy 0, so an object answer is resolved by searching the index with the text
        /// instead of by a known id.
        /// </summary>
        public void SetInput(string TEXT)
        {
            SetInput(TEXT, 0);
        }
        /// <summary>
        /// A full-match translation replaces the whole text with the first hit's TranslateTo.
        /// Otherwise each partial entry's lowercased Word is replaced by its lowercased
        /// TranslateTo, and double spaces are collapsed after each one. The text itself is not
        /// lowercased, so only lowercase occurrences of a Word are replaced: with a partial entry
        /// "pls" to "please", "show pls" becomes "show please", but "Show PLS" stays as it is.
        /// </summary>
        private string TranslateText(string text)
        {
            List<AITranslation> at = dalAI.GetAITranslations(text, TranslationTypes.CompareFull);
            if (at != null && at.Count() > 0)
            {
                return at.First().TranslateTo.Trim();
            }

            at = dalAI.GetAITranslations(text, TranslationTypes.ComparePartial);
            foreach (var t in at)
            {
                text = text.Replace(t.Word.ToLower(), t.TranslateTo.ToLower()).Trim();
                text = text.Replace("  ", " ");
            }
            return text;
        }

        /// <summary>
        /// A positive hMy means the reply already names an index row, so the object answer is
        /// fetched by that id and type rather than by matching words.
        /// </summary>
        public void SetInput(string TEXT, long hMy)
        {
            if (string.IsNullOrWhiteSpace(TEXT))
                return;
            // Apostrophes are removed before the text reaches any translation, index or keyword
            // lookup.
            TEXT = TEXT.Replace("'", "");
            // Every ended or not-started state treats the text as a new request and creates a new
            // DAL for it.
            if (SessionState == SessionStates.NotStarted || SessionState == SessionStates.SessionCompleted || SessionState == SessionStates.UserEnded ||
                    SessionState == SessionStates.RequestNotRecognized)
            {
                dalAI = new talrarelAssistantDAL();

                OriginalTEXT = TEXT;
                OriginalTEXTTranslated = TranslateText(TEXT);
                OriginalTEXTTokenized = OriginalTEXTTranslated;

                // The translated phrase "showactionlist" lists every action under a custom heading
                // and leaves the state at WaitingForUserToSelectAction.
                if (OriginalTEXTTranslated.ToLower() == "showactionlist")
                {
                    List<string> actions = dalAI.GetAIActionList("");
                    MultipleActionsFound(actions, "Here is the list:");
                    return;
                }
                
                // Order matters: TokenizeText reads AllObjectsCollection, and ProcessActions reads
                // the tokenized text it produces.
                SessionState = SessionStates.InProgress;
                AllObjectsCollection = dalAI.GetAIIndex(OriginalTEXTTranslated);
                TokenizeText();
                ProcessActions(new List<string>());
            }
            else
            {
                // Replies are translated but not tokenized, so "end session", "skip" and action
                // names are compared against the translated text.
                TEXT = TranslateText(TEXT);

                if (TEXT.ToLower() == "end session")
                {
                    SessionState = SessionStates.UserEnded;
                    // raise event for end of session
                    SessionEventArgs s = new SessionEventArgs();
                    s.SessionState = SessionState;
                    s.CurrentAction = currentAction;

                    SessionEnd?.Invoke(this, s);
                    return;
                }

                // The reply belongs to the question whose Sequence equals currentSequence, which
                // ProcessNextQuestion set before it prompted.
                if (SessionState == SessionStates.CollectingData)
                {
                    ai_ActionData ad = AllActionDataCollection.Find(a => a.Sequence == currentSequence);
                    // "skip" only works on optional questions; marking it COMPLETED makes the
                    // block below be bypassed, so ProcessNextQuestion moves on.
                    if (!ad.IsRequired && TEXT.ToLower() == "skip")
                    {
                        ad.Answer = "";
                        ad.Status = "COMPLETED";
                        OnInputCompleted?.Invoke(this, null);
                    }
                    if (ad.Status.ToLower() != "completed")
                    {
                        // Strips the "obj:" prefix so that, for example, "obj:Unit" becomes the
                        // type name "unit".
                        string sExpectedAnswer = ad.ExpectedAnswer.ToLower().Replace("obj:", "");

                        if (ad.ExpectedAnswer.ToLower().Contains("obj:"))
                        {
                            // With a known id, the row is fetched by hMy and type, and GetObjectID
                            // picks it, also filling any questions that expect its parent types.
                            if (hMy > 0)
                            {
                                var parentData = dalAI.GetAIIndexWhere(" hMy = " + hMy.ToString() + " and lower(ObjectType) = '" + sExpectedAnswer.ToLower() + "' ");
                                ad.Answer = GetObjectID(sExpectedAnswer, parentData).ToString();
                            }
                            else
                            {
                                // GetObjectID returns -1 when several objects of the type matched
                                // and none had a parent in the same result. The user is then shown
                                // those candidates and control returns to wait for their choice. A
                                // result of 0 means nothing matched, so the answer is cleared and
                                // the question stays pending.
                                List<AIIndex> ai = dalAI.GetAIIndex(TEXT);
                                if (ai.Count() >= 1 && ad.Status.ToLower()!="completed")
                                {
                                    // get answer from index
                                    ad.Answer = GetObjectID(sExpectedAnswer, ai).ToString();
                                    if (ad.Answer == "-1")
                                    {
                                        ua = new DataCollectionEventArgs();
                                        ua.ActionData = ad;

                                        string objtype = sExpectedAnswer;
                                        ua.Objects = ai.FindAll(a => a.ObjectType.ToLower() == objtype.ToLower());

                                        GetParents(ua.Objects);

                                        PromptUserForInput?.Invoke(this, ua);
                                        return;
                                    }
                                    else if (ad.Answer == "0")
                                        ad.Answer = "";
                                }
                            }
                        }
                        else
                        {
                            // Non-object answers: "text" and "custom" take the reply as it is,
                            // "number" only accepts digits once spaces are removed ("1 200" is
                            // stored as "1200"), and anything else is checked as a caret-separated
                            // choice list.
                            switch (sExpectedAnswer.ToLower())
                            {
                                case "text":
                                    ad.Answer = TEXT.Trim();
                                    break;
                                case "number":
                                    long l = 0;
                                    TEXT = TEXT.Replace(" ", "");
                                    if (long.TryParse(TEXT, out l))
                                        ad.Answer = TEXT.Trim();
                                    break;
                                case "custom":
                                    ad.Answer = TEXT.Trim();
                                    break;
                                default:
                                    string cc = ProcessCaretInput(TEXT,ad);
                                    if (cc != "~ERROR~")
                                    {
                                        ad.Answer = TEXT.Trim();
                                    }
                                    break;
                            }
                        }

                        // An empty answer leaves the question PENDING, so the ProcessNextQuestion
                        // call below asks it again.
                        if (!string.IsNullOrWhiteSpace(ad.Answer))
                        {
                            ad.Status = "COMPLETED";
                            OnInputCompleted?.Invoke(this, null);
                        }
                    }
                    // Runs whether or not this reply produced an answer, so the next prompt or the
                    // session end always follows a reply.
                    ProcessNextQuestion();
                }
                else if (SessionState == SessionStates.WaitingForUserToSelectAction)
                {
                    // The reply must equal one of the offered action names, ignoring case;
                    // otherwise the same list is raised again.
                    if (listofActions.ListOfActions.Find(x => x.Action.ToLower() == TEXT.ToLower()) != null)
                    {
                        SetCurrentAction(TEXT);
                    }
                    else
                    {
                        PromptUserWithActions?.Invoke(this, listofActions);
                    }
                }
            }
        }

        /// <summary>
        /// Returns "~ERROR~" only when ExpectedAnswer holds '^'-separated choices and the text
        /// equals none of them, ignoring case. For example, "Yes^No" accepts "no" and rejects
        /// "maybe". Without a '^', every text passes.
        /// </summary>
        private string ProcessCaretInput(string text, ai_ActionData ad)
        {
            if (ad.ExpectedAnswer.Contains("^"))
            {
                string[] answerChoices = ad.ExpectedAnswer.Split('^');
                if(string.IsNullOrWhiteSpace(Array.Find(answerChoices, s => s.ToLower().Equals(text.ToLower()))))
                {
                    return "~ERROR~";
                }
            }            
            return "";            
        }

        //this function evaluates the condition of a question
        private bool ProcessSequence(string condition)
        {
            if (string.IsNullOrWhiteSpace(condition))
            {
                return true;
            }

            // The condition is split at the first run of '!', '=', '<' or '>' characters. For
            // example, "Status=Open" gives lHand "Status", oper "=" and rHand "Open". With no
            // operator, oper stays empty and the default branch makes the result false.
            string pattern = "([!=<>]+)";
            string rHand = "";
            string lHand = "";
            string oper = "";
            Match m = Regex.Match(condition, pattern);
            if (m.Success)
            {
                int index = condition.IndexOf(m.Value, 0);
                lHand = condition.Substring(0, index).Trim();
                oper = condition.Substring(index, m.Length);
                rHand = condition.Substring(index + m.Length, condition.Length - (index + m.Length));
            }

            ai_ActionData ad = null;
            // Each case searches for a question whose ColumnName matches lHand and whose Answer
            // satisfies the comparison. "=" and "==" behave the same, and the string tests ignore
            // case. The ordering tests parse both sides as long and skip blank answers, so
            // "Count>5" holds when the Count question was answered "7".
            switch (oper)
            {
                case "==":
                case "=":
                    ad = AllActionDataCollection.Find(a => a.ColumnName.ToLower()== lHand.ToLower() && a.Answer.ToLower() == rHand.ToLower());
                    break;
                case "!=":
                    ad = AllActionDataCollection.Find(a => a.ColumnName.ToLower() == lHand.ToLower() && a.Answer.ToLower() != rHand.ToLower());
                    break;
                case ">":
                    ad = AllActionDataCollection.Find(a => a.ColumnName.ToLower() == lHand.ToLower() && !string.IsNullOrWhiteSpace(a.Answer) && long.Parse(a.Answer) > long.Parse(rHand.ToLower()));
                    break;
                case ">=":
                    ad = AllActionDataCollection.Find(a => a.ColumnName.ToLower() == lHand.ToLower() && !string.IsNullOrWhiteSpace(a.Answer) && long.Parse(a.Answer) >= long.Parse(rHand.ToLower()));
                    break;
                case "<":
                    ad = AllActionDataCollection.Find(a => a.ColumnName.ToLower() == lHand.ToLower() && !string.IsNullOrWhiteSpace(a.Answer) && long.Parse(a.Answer) < long.Parse(rHand.ToLower()));
                    break;
                case "<=":
                    ad = AllActionDataCollection.Find(a => a.ColumnName.ToLower() == lHand.ToLower() && !string.IsNullOrWhiteSpace(a.Answer) && long.Parse(a.Answer) <= long.Parse(rHand.ToLower()));
                    break;
                default:
                    break;
            }
            // if success, then next question has to be considered, else skip this question
            return ad != null;
        }

        /// <summary>
        /// Collects every parent type and id pair with an id above zero from all the objects into
        /// one OR-joined where clause, so a single DAL call fetches them all. Each object's
        /// ParentValueString1 and ParentValueString2 then get the matching Description for display.
        /// When there are no objects or no parents, no query is made.
        /// </summary>
        private void GetParents(List<AIIndex> objects)
        {
            string whereClause = "";

            foreach (var o in objects)
            {
                if (o.ParentValue1 > 0)
                {
                    if (!string.IsNullOrEmpty(whereClause))
                        whereClause += " OR ";
                    whereClause += " (lower(ObjectType) = '" + o.ParentType1.ToLower() + "' AND hMy = " + o.ParentValue1 + ") ";
                }
                if (o.ParentValue2 > 0)
                {
                    if (!string.IsNullOrEmpty(whereClause))
                        whereClause += " OR ";
                    whereClause += " (lower(ObjectType) = '" + o.ParentType2.ToLower() + "' AND hMy = " + o.ParentValue2 + ") ";
                }
            }

            if (!string.IsNullOrEmpty(whereClause))
            {
                List<AIIndex> ai = dalAI.GetAIIndexWhere(whereClause);
                foreach (var item in objects)
                {
                    if (item.ParentValue1 > 0)
                        item.ParentValueString1 = ai.Where(a => a.ObjectType.ToLower() == item.ParentType1.ToLower() && a.hMy == item.ParentValue1).Select(a => a.Description).FirstOrDefault();
                    if (item.ParentValue2 > 0)
                        item.ParentValueString2 = ai.Where(a => a.ObjectType.ToLower() == item.ParentType2.ToLower() && a.hMy == item.ParentValue2).Select(a => a.Description).FirstOrDefault();
                }
            }
        }

        private void TokenizeText()
        {
            // Example: with an indexed "Oak House" of type "Property", "status of Oak House"
            // becomes "status of ~Property~"; the rest is lowercased, but the type keeps its
            // stored case.
            OriginalTEXTTokenized = OriginalTEXTTranslated.ToLower();
            foreach (AIIndex ai in AllObjectsCollection)
            {
                // replace all occurances of Object's Description with its type. the type is replaced with description during Execution
                OriginalTEXTTokenized = OriginalTEXTTokenized.Replace(ai.Description.ToLower(), "~" + ai.ObjectType + "~");
            }
        }

        /// <summary>
        /// Searches for actions in phases and stops at the first phase that finds any. Phase 0
        /// searches keywords in the tokenized text. Phase 1 searches the tokenized text again with
        /// phase 1, phase 2 searches the untokenized OriginalTEXT, phase 3 uses GetAIActionList on
        /// the tokenized text, and phase 4 looks up actions linked to the distinct object types
        /// found. Only phase 0 fetches for itself; every later call receives the list its caller
        /// fetched. One match is chosen directly, and several are offered to the user.
        /// </summary>
        private void ProcessActions(List<string> ListOfActions, int PhaseNumber=0)
        {
            if (PhaseNumber == 0)
            {
                //get list of actions from what user asked
                ListOfActions = dalAI.GetAIActionFromKeyword(OriginalTEXTTokenized, PhaseNumber);
            }

            if (ListOfActions.Count == 0)
            {
                if (PhaseNumber == 0)
                {
                    ListOfActions = dalAI.GetAIActionFromKeyword(OriginalTEXTTokenized, 1);
                    ProcessActions(ListOfActions, 1);
                }
                else if (PhaseNumber == 1)
                {
                    ListOfActions = dalAI.GetAIActionFromKeyword(OriginalTEXT, 2);
                    ProcessActions(ListOfActions,2);
                }
                else if (PhaseNumber == 2)
                {
                    ListOfActions = dalAI.GetAIActionList(OriginalTEXTTokenized);
                    ProcessActions(ListOfActions,3);
                }
                else if (PhaseNumber == 3)
                {
                    ListOfActions = dalAI.GetAIActionFromObject(AllObjectsCollection.Select(x => x.ObjectType).Distinct().ToList());
                    ProcessActions(ListOfActions,4);
                }
                else {
                    // All phases came back empty, so the request ends as not recognized and no
                    // questions are asked.
                    SessionState = SessionStates.RequestNotRecognized;
                    // raise event for request not recognized
                    SessionEventArgs s = new SessionEventArgs();
                    s.SessionState = SessionState;
                    s.CurrentAction = currentAction;
                    SessionEnd?.Invoke(this, s);
                    return;
                }
            }
            else if (ListOfActions.Count == 1)
            {
                SetCurrentAction(ListOfActions[0]);
            }
            else if (ListOfActions.Count > 1)
            {
                MultipleActionsFound(ListOfActions);
            }
        }

        /// <summary>
        /// Starts a session for a known action without searching for one. ActionData is treated
        /// like a request text, so its objects and keywords can pre-fill answers before any
        /// question is asked.
        /// </summary>
        public void SetCurrentAction(string ActionName, string ActionData)
        {
            isAssistant = false;
            dalAI = new talrarelAssistantDAL();

            OriginalTEXT = ActionData;
            OriginalTEXTTranslated = TranslateText(ActionData);
            OriginalTEXTTokenized = OriginalTEXTTranslated;

            SessionState = SessionStates.InProgress;
            AllObjectsCollection = dalAI.GetAIIndex(OriginalTEXTTranslated);
            TokenizeText();
            SetCurrentAction(ActionName);
        }

        /// <summary>
        /// Copies each question of the action into a fresh entry marked PENDING. Questions that
        /// expect "obj:Type" are then pre-filled through GetObjectID from the objects found in the
        /// request. An id above zero completes the question, 0 clears the answer, and -1 is kept so
        /// ProcessNextQuestion asks again with the candidates. Finally the state becomes
        /// CollectingData and the first question is processed.
        /// </summary>
        internal void SetCurrentAction(string ActionName)
        {

            currentAction = ActionName;
            // get ActionData for current action
            List<AIActionData> aIActionDatas = dalAI.GetAIActionData(ActionName);
            AllActionDataCollection.Clear();
            foreach (AIActionData aid in aIActionDatas)
            {
                AllActionDataCollection.Add(
                    new ai_ActionData
                    {
                        hMy = aid.hMy,
                        Sequence = aid.Sequence,
                        Action = aid.Action,
                        Question = aid.Question,
                        ExpectedAnswer = aid.ExpectedAnswer,
                        IsRequired = aid.IsRequired,
                        Status = "PENDING",
                        ColumnName = aid.ColumnName,
                        Condition = aid.Condition
                    }
                );
            }
            foreach (ai_ActionData ad in AllActionDataCollection)
            {
                // For "obj:Unit" this gives ["obj", "Unit"]. The status check matters because
                // resolving an earlier object can complete this question through
                // UpdateParentsInActionData.
                string[] par = ad.ExpectedAnswer.Split(':');
                if (par[0].ToLower() == "obj" && ad.Status.ToLower()!="completed")
                {
                    ad.Answer = GetObjectID(par[1]).ToString();
                    if (long.Parse(ad.Answer) > 0)
                    {
                        ad.Status = "COMPLETED";
                        OnInputCompleted?.Invoke(this, null);
                    }
                    else if (ad.Answer == "0")
                        ad.Answer = "";
                }
            }

            SessionState = SessionStates.CollectingData;
            ProcessNextQuestion();
        }

        /// <summary>
        /// Walks the pending questions in list order. A false condition completes a question
        /// silently with a blank answer. An answer other than "-1" already present is left as it
        /// is. A missing answer is first tried from keywords. The method returns after the first
        /// prompt it raises, and the next SetInput resumes the walk here. Only when no pending
        /// question prompts does the session complete.
        /// </summary>
        private void ProcessNextQuestion()
        {
            foreach (ai_ActionData ad in AllActionDataCollection.Where(x => x.Status.ToLower() != "completed"))
            {
                currentSequence = ad.Sequence;

                if (ProcessSequence(ad.Condition))
                {
                    if (!string.IsNullOrWhiteSpace(ad.Answer))
                    {
                        // answer is already there, ask again only when the lookup failed
                        if (ad.Answer != "-1")
                            continue;

                        // lookup failed or process requests for manual entry, so prompt the same question again and look up
                        ua = new DataCollectionEventArgs();
                        ua.ActionData = ad;

                        string objType = ad.ExpectedAnswer.ToLower().Replace("obj:", "");
                        ua.Objects = AllObjectsCollection.FindAll(a => a.ObjectType.ToLower() == objType.ToLower());
                    }
                    else
                    {
                        // there is no answer yet
                        // so use function to extract name or if there is
                        // a value param, then get it from keywrods
                        ad.Answer = GetAnswerFromKeyword(ad.hMy);

                        if (!string.IsNullOrWhiteSpace(ad.Answer))
                        {
                            ad.Status = "COMPLETED";
                            OnInputCompleted?.Invoke(this, null);
                            continue;
                        }

                        string objType = ad.ExpectedAnswer.ToLower().Replace("obj:", "");
                        if (objType.ToLower() == "custom")
                        {
                            GetCustomInput?.Invoke(this, null);
                            return;
                        }
                        ua = new DataCollectionEventArgs();
                        ua.ActionData = ad;
                        ua.Objects = AllObjectsCollection.FindAll(a => a.ObjectType.ToLower() == objType.ToLower());
                    }
                    GetParents(ua.Objects);
                    PromptUserForInput?.Invoke(this, ua);
                    return;
                }
                else
                {
                    ad.Answer = "";
                    ad.Status = "COMPLETED";
                    continue;
                }
            }

            SessionState = SessionStates.SessionCompleted;

            // raise event for data input done, call the api
            SessionEventArgs s = new SessionEventArgs();
            s.SessionState = SessionState;
            foreach (ai_ActionData ad in AllActionDataCollection)
            {
                SessionData sd = new SessionData();
                sd.ColumnName = ad.ColumnName;
                sd.ColumnValue = ad.Answer;
                s.SessionData.Add(sd);
            }
            s.CurrentAction = currentAction;

            SessionEnd?.Invoke(this, s);
        }

        /// <summary>
        /// Each keyword pattern of the question holds a placeholder in braces, such as "call
        /// {value:personname}". The braces become the capture "(.*)", and the result is matched as
        /// a regex against the translated request, so other regex characters in a keyword keep
        /// their regex meaning. The first non-blank capture is returned, passed through ExtractName
        /// when the placeholder is value:personname. If no pattern captures anything, the result is
        /// "".
        /// </summary>
        private string GetAnswerFromKeyword(long hActiondata)
        {
            List<AIActionDataKeywords> lkw = dalAI.GetAIActionDataKeywords(hActiondata);

            foreach (AIActionDataKeywords ai in lkw)
            {
                string k = ai.Keywords.Trim();
                int p1 = 0, p2 = 0;
                string par = "";
                p1 = k.IndexOf("{");
                p2 = k.IndexOf("}");
                par = k.Substring(p1 + 1, p2 - p1 - 1);

                // The greedy {(.*)} spans from the first '{' to the last '}', so a keyword has one
                // capture group however many braces it holds.
                var s = Regex.Replace(k, @"{(.*)}", "(.*)");
                Match m1 = Regex.Match(OriginalTEXTTranslated, s);
                if (!string.IsNullOrWhiteSpace(m1.Groups[1].Value))
                {
                    if (par.ToLower() == "value:personname")
                    {
                        // extract the person's name and ignore the unit name which can have titles
                        return ExtractName(m1.Groups[1].Value);
                    }
                    else
                    {
                        return m1.Groups[1].Value;
                    }
                }
            }
            return "";
        }

        private string ExtractName(string nameText)
        {
            // The logic here is to tokenize but then remove all object descriptions (like "The Majestics") and their object type (like "Property")
            // Parse the nameText from right to left and accumulate words only if the words are in upper case, otherwise break from the loop
            // Advantage - if the unit name is "The Majestics" then this will avoid extracting that as the name since its there in index
            // Only problem, is if the user also said Unit after the unit name - "What is the status in Majestics Unit 101?
            string extractedName = "";
            // Only the first occurrence of a property or unit description is removed, and only
            // when it does not start at position 0.
            foreach (AIIndex a in AllObjectsCollection)
            {
                if (a.ObjectType.ToLower() == "property" || a.ObjectType.ToLower() == "unit")
                {
                    int p = nameText.ToLower().IndexOf(a.Description.ToLower(), 0);
                    if (p > 0)
                        nameText = nameText.Remove(p, a.Description.Length);
                    nameText.Replace("  ", "");
                }
            }

            string[] NameWords = nameText.Split(' ');
            bool isName = false;
            // Trace for "call Dr John Smith" giving "Dr John Smith": "Smith" is taken first, and
            // "John" is added because it starts in upper case. Then "dr" sets isName and stops the
            // scan, giving "John Smith". A lowercase word after the first one stops the scan too,
            // so "the manager John" gives "John".
            for (int i = NameWords.Count() - 1; i >= 0; i--)
            {
                string word = "";
                word = NameWords[i];

                // A word containing a dot (as in "Mr.") ends the name only once at least one word
                // has been taken.
                if (NameWords[i].Contains(".") && extractedName.Length > 0)
                    isName = true;
                else switch (NameWords[i].ToLower())
                    {
                        case "mr":
                        case "ms":
                        case "dr":
                        case "miss":
                        case "mrs":
                        case "master":
                        case "doctor":
                        case "mister": isName = true;
                            break;
                        case "from":
                        case "of":
                        case "unit":
                        case "property":
                        // These connector words are dropped without ending the scan, so "Smith of"
                        // still yields "Smith".
                        case "the": word = "";
                            break;
                    }

                if (isName) break;

                if (!string.IsNullOrWhiteSpace(word.Trim()))
                {
                    if (extractedName.Trim().Length != 0 && word.Substring(0, 1) != word.Substring(0, 1).ToUpper())
                        break;
                    extractedName = extractedName.Insert(0, word + " ");
                }
            }

            return extractedName.Trim().Replace("  ", " ");
        }

        /// <summary>
        /// Returns the id of the one object of ObjectType, -1 when several are found and none can
        /// be told apart, or 0 when none is found. SetCurrentAction, SetInput and
        /// ProcessNextQuestion rely on exactly these three outcomes. When no list is passed,
        /// AllObjectsCollection is both the source of candidates and the place parents are looked
        /// for.
        /// </summary>
        public long GetObjectID(string ObjectType, List<AIIndex> objects=null)
        {
            List<AIIndex> currentObjects;
            if (objects == null)
            {
                currentObjects = AllObjectsCollection.FindAll(a => a.ObjectType.ToLower() == ObjectType.ToLower());
                objects = AllObjectsCollection;
            }
            else
            {
                currentObjects = objects.FindAll(a => a.ObjectType.ToLower() == ObjectType.ToLower());
            }

            // With no candidate of the type, the candidates last shown to the user are used
            // instead, so a reply can be resolved against the earlier prompt.
            if (currentObjects.Count == 0 && ua != null)
                currentObjects = ua.Objects;

            if (currentObjects.Count == 1)
            {
                // A single candidate also settles its parents: questions expecting the parent
                // types are filled, from the same list when present, or else from a DAL query
                // built from the candidate's parent pairs.
                List<AIIndex> parents = objects.FindAll(a => (a.hMy == currentObjects[0].ParentValue1 &&
                    a.ObjectType.ToLower() == currentObjects[0].ParentType1.ToLower())
                    || (a.hMy == currentObjects[0].ParentValue2 && a.ObjectType.ToLower() == currentObjects[0].ParentType2.ToLower()));
                if (parents.Count >= 1)
                {
                    UpdateParentsInActionData(parents);
                }
                else
                {
                    string whClause = "";
                    if (!string.IsNullOrWhiteSpace(currentObjects[0].ParentType1))
                    {
                        whClause = "(lower(ObjectType) = '" + currentObjects[0].ParentType1.ToLower() + "' And hMy = " + currentObjects[0].ParentValue1 + ")";
                    }

                    if (!string.IsNullOrWhiteSpace(currentObjects[0].ParentType2))
                    {
                        whClause = (string.IsNullOrWhiteSpace(whClause) ? "" : whClause + " Or ");
                        whClause = whClause + "(lower(ObjectType) = '" + currentObjects[0].ParentType2.ToLower() + "' And hMy = " + currentObjects[0].ParentValue2 + ")";
                    }

                    if (!string.IsNullOrWhiteSpace(whClause))
                    {
                        parents = dalAI.GetAIIndexWhere(whClause);
                        UpdateParentsInActionData(parents);
                    }
                }
                return currentObjects[0].hMy;
            }
            else if (currentObjects.Count > 1)
            {
                foreach (AIIndex obj in currentObjects)
                {
                    // With several candidates, the first whose parent also appears in the list
                    // wins; for example, of two units with the same number, the one whose property
                    // was named too. Because && binds tighter than ||, the check that the parent
                    // is not itself of ObjectType applies only to the second parent pair.
                    List<AIIndex> parents = objects.FindAll(a => (a.hMy == obj.ParentValue1 && a.ObjectType.ToLower() == obj.ParentType1.ToLower())
                        || (a.hMy == obj.ParentValue2 && a.ObjectType.ToLower() == obj.ParentType2.ToLower()) && a.ObjectType.ToLower() != ObjectType.ToLower());
                    if (parents.Count >= 1)
                    {
                        UpdateParentsInActionData(parents);
                        return obj.hMy;
                    }
                }
                return -1;
            }
            else return 0;
        }

        /// <summary>
        /// Each parent completes every question whose ExpectedAnswer is "obj:" plus that parent's
        /// type, overwriting any earlier answer and raising OnInputCompleted once per question. A
        /// null list is ignored.
        /// </summary>
        public void UpdateParentsInActionData(List<AIIndex> Parents)
        {
            if (Parents == null) return;

            foreach (AIIndex ai in Parents)
            {
                foreach (ai_ActionData ap in AllActionDataCollection.Where(x => x.ExpectedAnswer.ToLower() == "obj:" + ai.ObjectType.ToLower()))
                {
                    ap.Answer = ai.hMy.ToString();
                    ap.Status = "COMPLETED";
                    OnInputCompleted?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Builds one ActionItem per action name from the DAL's action record. A stored icon name
        /// is parsed into IconSet, and talrarel_New_Task is used when there is none. The default
        /// heading shows a horizontal list, while a supplied heading shows a vertical one.
        /// </summary>
        private void MultipleActionsFound(List<string> ListOfActions, string heading = "")
        {
            SessionState = SessionStates.WaitingForUserToSelectAction;

            listofActions = new PromptUserActionsEventArgs();
            foreach (string s in ListOfActions)
            {
                AIActionMaster aam 	= dalAI.GetAIAction(s);
                ActionItem item 	= new ActionItem();
                item.Action         = aam.Action;

                if (!string.IsNullOrWhiteSpace(aam.Icon))
                    item.Icon = Util.GetEnum<IconSet>(aam.Icon);
                else
                    item.Icon = IconSet.talrarel_New_Task;

                listofActions.ListOfActions.Add(item);
            }

            if (heading == "")
            {
                heading = "Please select an action:";
                listofActions.ShowHorizontalList = true;
            }
            else
                listofActions.ShowHorizontalList = false;
            listofActions.HeadingDescription = heading;
            PromptUserWithActions?.Invoke(this, listofActions);
        }

        /// <summary>
        /// NotStarted, UserEnded, SessionCompleted and RequestNotRecognized all make the next
        /// SetInput start a new request.
        /// </summary>
        public enum SessionStates
        {
            NotStarted,
            InProgress,
            WaitingForUserToSelectAction,
            CollectingData,
            UserEnded,
            SessionCompleted,
            RequestNotRecognized,
            Error
        }

        public class ActionItem
        {
            public string Action { get; set; }
            public IconSet Icon { get; set; }
        }

        public class PromptUserActionsEventArgs : EventArgs
        {
            public bool ShowHorizontalList = false;
            public List<ActionItem> ListOfActions = new List<ActionItem>();
            public string HeadingDescription = "";
        }

        /// <summary>
        /// ActionData is the live question object, so a handler sees its current Answer, such as
        /// "-1" after an object search that could not pick one.
        /// </summary>
        public class DataCollectionEventArgs : EventArgs
        {
            public ai_ActionData ActionData = new ai_ActionData();
            public List<AIIndex> Objects = new List<AIIndex>();
        }

        public class SessionData
        {
            public string ColumnName { get; set; }
            public string ColumnValue { get; set; }
        }

        /// <summary>
        /// SessionData is filled only when all questions are done; the user-ended and
        /// not-recognized events carry an empty list.
        /// </summary>
        public class SessionEventArgs : EventArgs
        {
            public SessionStates SessionState;
            public List<SessionData> SessionData = new List<SessionData>();
            public string CurrentAction;
        }

        /// <summary>
        /// Per-session copy of one question. Status is "PENDING" or "COMPLETED" and is compared
        /// ignoring case. ExpectedAnswer is "obj:Type", "text", "number", "custom" or a
        /// '^'-separated choice list. An Answer of "-1" marks an object search that could not pick
        /// one.
        /// </summary>
        public class ai_ActionData
        {
            public long hMy { get; set; }
            public int Sequence { get; set; }
            public string Action { get; set; }
            public string Question { get; set; }
            public string ExpectedAnswer { get; set; }
            public bool IsRequired { get; set; }
            public string Answer { get; set; }
            public string Status { get; set; }
            public string ColumnName { get; set; }
            public string Condition { get; set; }
        }
    }
}
