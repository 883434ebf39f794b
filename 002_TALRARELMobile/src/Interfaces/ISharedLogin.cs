/*
 * Reads shared login text asynchronously and writes login data given as a string.
 */
namespace TALRAREL.Mobile.Interfaces;
using System.Threading.Tasks;
public interface ISharedLogin
{
    Task<string> ReadSharedElevateLogin();
    void WriteSharedLoginInfo(string sEncryptedData);
}
