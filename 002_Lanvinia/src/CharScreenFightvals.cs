/*
 * Shows the weapon skill values and the attack, parry and ranged breakdown for the current
 * character. Both update steps subtract the equipped weapon's at and pa from the total AT and PA
 * effects, so the weapon bonus is added back only to the currently selected skill. updatePC runs
 * both steps after a null check.
 */
using UnityEngine;

public class CharScreenFightvals : CharScreenPage {

  public WeaponSkillView[] wskills;

  public UILabel calcAttack;
  public UILabel calcParry;
  public UILabel calcRanged;

  private void UpdateWeaponSkills() {

    string ccs = pc.currentWeaponSkill;
    var weapon = pc.inventory["weapon"];

    int atmod = 0;
    int pamod = 0;

    if (weapon != null) {
      atmod = (weapon.baseitem as PRIVIVAN.Model.WeaponDefinition).at;
      pamod = (weapon.baseitem as PRIVIVAN.Model.WeaponDefinition).pa;

    }

    // An AT effect of 5 with a weapon at of 2 gives atEff 3. The selected skill then shows atbase
    // + 3 + 2, and the other skills show atbase + 3.
    int atEff = pc.getEffect("AT") - atmod;
    int paEff = pc.getEffect("PA") - pamod;

    int baseAT,BasePA;
    foreach (WeaponSkillView wsv in wskills) {
      if (pc.weaponskills.ContainsKey(wsv.dataID)) {
        wsv.skill = pc.weaponskills[wsv.dataID];
        // Ranged skills use fkbase plus the FK effect and no parry value. Skills missing from
        // pc.weaponskills keep their old state.
        if (wsv.skill.type.sktype == PRIVIVAN.Model.BaseType.fernwaffe) {
          baseAT = pc.fkbase + pc.getEffect("FK");
          if (wsv.dataID == ccs) {
            baseAT += atmod;
          }
          wsv.SetBaseValue(baseAT, 0);
        }
        else {
          baseAT = pc.atbase + atEff;
          BasePA = pc.pabase + paEff;
          if (wsv.dataID == ccs) {
            baseAT += atmod;
            BasePA += pamod;
          }
          wsv.SetBaseValue(baseAT, BasePA);

        }
        wsv.SetHighlight(wsv.dataID == ccs);
      }
    }

  }


  private void UpdateBaseCalcs() {
    var weapon = pc.inventory["weapon"];

    int atmod = 0;
    int pamod = 0;

    if (weapon != null) {
      atmod = (weapon.baseitem as PRIVIVAN.Model.WeaponDefinition).at;
      pamod = (weapon.baseitem as PRIVIVAN.Model.WeaponDefinition).pa;

    }

    int atEff = pc.getEffect("AT") - atmod;
    int paEff = pc.getEffect("PA") - pamod;

    calcAttack.text = string.Format("\n{0}\n{1}\n{2}\n{3}", pc.atbase, atEff, atmod, pc.atbase + atEff + atmod);
    calcParry.text = string.Format("\n{0}\n{1}\n{2}\n{3}", pc.pabase, paEff, pamod, pc.pabase + paEff + pamod);
    // The ranged label lists total, effect and base, while the other two list base, effect, weapon
    // and total.
    calcRanged.text = string.Format("\n{0}\n{1}\n{2}", pc.fkbase + pc.getEffect("FK"), pc.getEffect("FK"), pc.fkbase);
  }

  public override void setLevelupMode(bool on) {
    base.setLevelupMode(on);
    foreach (WeaponSkillView wsv in wskills) {
      wsv.SetLevelupmode(on);
    }
  }

  public override void updatePC() {
    if (pc == null) {
      return;
    }
    UpdateWeaponSkills();
    UpdateBaseCalcs();

  }
}
