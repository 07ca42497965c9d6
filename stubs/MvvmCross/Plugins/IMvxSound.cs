// Stand-in for the Sound plugin's IMvxSound (Cirrious.MvvmCross.Plugins.Sound).
namespace Cirrious.MvvmCross.Plugins.Sound
{
    public interface IMvxSound
    {
        void Play(string soundId);
    }
}
