/*
 * Supplies the list of ICaldanexAI items to index in one call.
 */
namespace TALRAREL.Mobile.Interfaces;
using System.Collections.Generic;
public interface ICaldanexAIDAL
{
    List<ICaldanexAI> GetIndexData();
}
