/*
 * Lists the kinds of action a combatant can choose, with none meaning no action.
 */
namespace PRIVIVAN.Model
{
    public enum ActionChoice
    {
        melee, ranged, magic, none
    }
}
