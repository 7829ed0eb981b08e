/*
 * Audio channels: UI, music, and one for each kind of sound effect.
 */
namespace Audio
{
    public enum Channel
    {
        UI,
        Music,
        SoundEffectsShoot,
        SoundEffectsImpact,
        SoundEffectsLaser,
        SoundEffectsGeneric,
        SoundEffectsExplosion,
    }
}
