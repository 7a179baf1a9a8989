/*
 * Holds the attacking character, the defending character and the action choice for one battle
 * attack.
 */
using PRIVIVAN.Model;

public class BattleAttackInfo
{
    public BattleAttackInfo() { }

    public BattleCharBehaviour Attacker
    {
        get;
        set;
    }

    public BattleCharBehaviour Defender
    {
        get;
        set;
    }

    public ActionChoice ActionChoice
    {
        get;
        set;
    }
}
