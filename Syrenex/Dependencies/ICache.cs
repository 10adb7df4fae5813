using System.Threading.Tasks;

namespace Syrenex.Dependencies
{
    public interface ICache
    {
        /// <summary>
        /// Removes the app's cached objects of type T.
        /// </summary>
        Task RemoveObjects<T>();
    }
}
