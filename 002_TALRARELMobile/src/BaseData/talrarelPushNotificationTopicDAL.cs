/*
 * Keeps push notification topic names in the system database as a set without duplicates. AddTopic
 * trims and lower-cases each name before checking for it, and GetTopics lists the stored names.
 */
using System.Collections.Generic;
using System.Linq;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.BaseData
{
    public class talrarelPushNotificationTopicDAL: talrarelSystemDAL
    {
        protected override void CreateTables()
        {
            CreateTable<PushNotificationTopic>();
        }

        public List<string> GetTopics()
        {
            List<string> retVal = new List<string>();
            foreach (var topic in Table<PushNotificationTopic>())
            {
                // Names come back exactly as stored, which for topics added through AddTopic means
                // trimmed and lower-case.
                retVal.Add(topic.Description);
            }

            return retVal;
        }

        public void AddTopic(string topic)
        {
            // Normalising before the lookup makes " News " and "news" the same topic, so only one
            // row is saved per normalised name. An existing topic is left untouched.
            topic = topic.Trim().ToLower();
            var existingTopic = Table<PushNotificationTopic>().Where(t => t.Description == topic).FirstOrDefault();

            if(existingTopic == null)
            {
                existingTopic = new PushNotificationTopic()
                {
                    Description = topic
                };

                Save(existingTopic);
            }
            
        }

        public void DeleteAll()
        {
            base.DeleteAll<PushNotificationTopic>();
        }
    }
}
