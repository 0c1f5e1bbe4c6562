/*
 * Chooses between an Arcade and a Realistic damage model.
 */
namespace AirFight
{
    public enum DamageMode
    {
        Arcade,
        Realistic
    }
}
