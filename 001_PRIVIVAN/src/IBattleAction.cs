using UnityEngine;

/// <summary>
/// These are the keys GetAudioClip resolves to sounds shared by the controller and the actions.
/// </summary>
public enum BattleGeneralAudio
{
    walk,
    run,
    spellFail,
    attackFail,
    attackParry,
    attackOk,
    rangedAttack,
    victory,
    defeat,
    ATTACK = attackOk, PARRY = attackParry, MAGICFAIL = spellFail, RANGEDFLY = rangedAttack
}

/// <summary>
/// Visual callbacks take a plain Component, so visuals can pass themselves without depending on the
/// battle model types.
/// </summary>
public interface IBattleController
{
    //wird vom Visual und von den Actions gebraucht
    AudioClip GetAudioClip(BattleGeneralAudio which);

    void execWait(); 
    bool execMoveCharacterTo(PRIVIVAN.Model.Tile tile, bool doescape=false); //bewegt den currentAttacker auf das gewünschte Tile, manchmal kommt er nicht ganz hin, dann return false.
    bool execAttackCharacterAt(PRIVIVAN.Model.BattleCharacter target); //bewegt den aktuellen Charakter angreifend zum Target und ruft VisualAttackStarted auf
    void execCastSpellAt(PRIVIVAN.Model.BattleCharacter target);


    //visuals
    void ActivateFollowCam(Transform t);
    void handleRangedFail();
    void OnCharacterHover(Component bcbc, bool isIn);
    void OnCharacterClick(Component bcbc); //Hit user input and all that
    bool IsCurrentAttacker(Component bcbc);
    bool IsCurrentTarget(Component bcbc);
    bool IsAttackerReady { get; } //Is the controller itself ready and waiting for player input?
    bool IsDefenderReady { get; } //the guys in the visuals need to know this, so we pass it through
    void VisualTurnDone(Component bcbc);
    void VisualMoveDone(bool escapeWhenArrived=false,Component whoc=null);
    void VisualAttackStarted();
    void VisualGetHit();
    void VisualBlock();

    void ForwardBAV(string which, Vector2 delta);

    float VisualsTimeFactor { get; }
    bool IsFastVisualSpeed { get; }
    bool IsAutoBattleEnabled { get;  }

    Transform targetTransform { get; }
}
