/*
 * Lets shared code play a bundled sound through the platform project.
 */
namespace Syrenex.Dependencies
{
    public interface IAudio
    {
        void PlayMp3File(string fileName);
    }
}
