/*
 * Runs a character creation window. It picks a random class and gender, rolls base values into a
 * new PlayerCharacter, and lets the player place rolled numbers into seven positive and seven
 * negative attribute entries. The player can then trade points between the two sides and save the
 * result. Assigning cGen cascades into refilling the class list, a new name and updateClass, so
 * most state changes pass through updateClass and copyAttributes. copyAttributes mirrors entry
 * values into pc after every placed number or exchange step, and it is the only place the save
 * button can become enabled. Entries are matched to attribute codes by array index.
 */
using PRIVIVAN;
using PRIVIVAN.Model;

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class CharacterGenerator : WindowControl
{
	public oneEntry[] positiveVals;
	public oneEntry[] negativeVals;
	public UILabel[] baseValues;
	public UILabel[] baseCaptions;
	public UIInput shortName;
	public UIInput longName;
	public UICraftyPopupList classDD;
	public UICraftyImageButton btGender;
	public GameObject rolledTexts;
	public UILabel rollResult;
	public UICraftyImageButton btExchange;
	public UICraftyImageButton btRoll;
	public UICraftyImageButton btSave;
	public UITexture charImage;
	public Animator HeroController;
	public GameObject vischarParent;
	
	private GameObject vischar;
	private BattleCharAccessory bca;
	
	/// <summary>
	/// Index i of each array pairs with positiveVals[i] or negativeVals[i]; rollNextNumber uses a
	/// literal 7 for the negative phase, matching this length.
	/// </summary>
	private readonly string[] positiveAttr = { "MU", "KL", "CH", "FF", "GE", "IN", "KK" };
	private readonly string[] negativeAttr = { "AG", "HA", "RA", "GG", "TA", "NG", "JZ" };
	
	private PlayerCharacter pc;
	/// <summary>
	/// Filled once by fillClassByGender; cClassIndex indexes both this list and classDD.items, so
	/// both must keep the same order.
	/// </summary>
	private List<CharacterClass> idToClass;
	private int cClassIndex;
	private bool userChangedName = false;
	
	private Gender _cGen = Gender.w;
	/// <summary>
	/// The setter updates the gender button label and runs OnGenderChange, so every assignment,
	/// including the random one in newCharacter, refreshes the class list, name and view.
	/// </summary>
	private Gender cGen {
		get { return _cGen; }
		set { _cGen = value; btGender.targetLabel.text = LanveLio.Loca("chartext_"+((_cGen==Gender.w) ? "fe" : string.Empty)+"male"); OnGenderChange(); }
	}
	private int imageIndex = 0;
	public static CharacterGenerator mInst;
	
	private List<string> availCharPic;
	private CharacterClass cClass;
	
	/// <summary>
	/// inRollState is true while rolled numbers are being placed; inPosState says which side the
	/// current number or exchange step applies to; attribsToGo counts entries still open on that
	/// side; rollres holds the number waiting to be placed.
	/// </summary>
	private bool inRollState;
	private bool inPosState;
	private int attribsToGo;
	private int rollres;
	/// <summary>
	/// -1 means no exchange is running, otherwise it counts finished steps (0 to 2); exchangeDelta
	/// is +1 or -1 and is fixed by the first step.
	/// </summary>
	private int inExchangeState = -1;
	private int exchangeDelta = 0;
	
	/// <summary>
	/// Wires each entry back to this generator and sets its polarity; mInst set here is what the
	/// static show() relies on.
	/// </summary>
	private void Start() {
		mInst = this;
		try {
			idToClass = new List<CharacterClass>();
			for (int i=0; i< positiveAttr.Length; i++) {
				positiveVals[i].chargen = this;
				positiveVals[i].isPositive = true;
			}
			for (int i=0; i<negativeAttr.Length; i++) {
				negativeVals[i].chargen = this;
				negativeVals[i].isPositive = false;
			}
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}
	
	public void OnLocalize()
	{
	    try
	    {
		for (int i = 0; i < positiveAttr.Length; i++)
		{
		    positiveVals[i].attribute = positiveAttr[i];
		}
		for (int i = 0; i < negativeAttr.Length; i++)
		{
		    negativeVals[i].attribute = negativeAttr[i];
		}
	    }
	    catch (Exception e)
	    {
		Debug.LogException(e);
	    }
	}
	
	public override void closeWindow() {
		hideWindow();
		
		MusicControl.PlayAmbient("temple");
	}
	
	public void close() {
		closeWindow();
	}
	
	public void OnToggleGender() {
		if (cGen == Gender.m)
			cGen = Gender.w;
		else
			cGen = Gender.m;
	}
	/// <summary>
	/// Resets to a fresh random character with all entries at 0, no roll or exchange running, and
	/// only the roll button enabled. The gender assignment already refreshes the class through the
	/// setter, and the final updateClass(true) also rerolls the base values using the new name.
	/// </summary>
	private void newCharacter() {
		// On the first call idToClass is still empty, so the index becomes 0; the gender
		// assignment on the next line fills the list.
		cClassIndex = UnityEngine.Random.Range(0, idToClass.Count);
		cGen = UnityEngine.Random.Range(0, 2) == 0 ? Gender.m : Gender.w;
		
		for (int i=0; i<positiveVals.Length; i++) {
			positiveVals[i].cVal = 0;
		}
		for (int i=0; i<negativeVals.Length; i++) {
			negativeVals[i].cVal = 0;
		}
		inRollState = false;
		inExchangeState = -1;
		rollResult.text = string.Empty;
		btRoll.isEnabled = true;
		btExchange.isEnabled = false;
		btSave.isEnabled = false;
		regenName();
		updateClass(true);
	}
	
	/// <summary>
	/// The short name is the full name up to its first comma or space, e.g. "Alrik Sohn" gives
	/// "Alrik".
	/// </summary>
	public void regenName() {
		string fullname = RandomName.generateCharName(cGen == Gender.m, cClass.nameset);
		
		shortName.text = fullname.Substring(0, fullname.IndexOfAny(new char[] { ',', ' ' }));
		longName.text = fullname;
	}
	
	/// <summary>
	/// Rebuilds the dropdown captions for the current gender. idToClass is only filled when empty,
	/// so later calls just relabel; this keeps item i matched to idToClass[i] as long as
	/// CharacterClass.repo.Values yields the classes in the same order.
	/// </summary>
	private void fillClassByGender() {
		classDD.items.Clear();
		LanveLio loca = LanveLio.instance;
		bool classesEmpty = (idToClass.Count == 0);
		foreach (CharacterClass c in CharacterClass.repo.Values) {
			if (!c.hiddenInChargen) {
				if (classesEmpty)
					idToClass.Add(c);
				classDD.items.Add(loca.Get(c.langkey(cGen)));
			}
		}
		
		classDD.selection = classDD.items[cClassIndex];
	}
	
	/// <summary>
	/// Relabels the classes and renames the character unless the user typed a name. It then
	/// refreshes the picture and avatar without rerolling, and updates the gender of an existing
	/// pc.
	/// </summary>
	public void OnGenderChange() {
		fillClassByGender();
		
		if (!userChangedName)
			regenName();
		
		updateClass(false);
		if (pc != null)
			pc.geschlecht = cGen;
	}
	
	/// <summary>
	/// The dropdown index maps straight into idToClass, and picking a class rerolls the base
	/// values.
	/// </summary>
	public void OnClassChange() {
		cClassIndex = classDD.selectionIndex;
		
		updateClass(true);
	}
	
	private void initializeView() {
		newCharacter();
	}
	
	/// <summary>
	/// Hands each entry the class prerequisite for its attribute code, or null when the class sets
	/// none.
	/// </summary>
	private void updateMinMax() {
		CharacterClass c = cClass;
		for (int i=0; i<positiveVals.Length; i++) {
			if (c.prerequisites.ContainsKey(positiveAttr[i]))
				positiveVals[i].prereq = c.prerequisites[positiveAttr[i]];
			else
				positiveVals[i].prereq = null;
		}
		for (int i=0; i<negativeVals.Length; i++) {
			if (c.prerequisites.ContainsKey(negativeAttr[i]))
				negativeVals[i].prereq = c.prerequisites[negativeAttr[i]];
			else
				negativeVals[i].prereq = null;
		}
	}
	
	/// <summary>
	/// This is the central class refresh: it picks a random picture index, and changeImage then
	/// steps one picture forward from it. It also rebuilds the 3D avatar and the prerequisites;
	/// reroll true additionally creates a new pc.
	/// </summary>
	private void updateClass(bool reroll) {
		cClass = idToClass[cClassIndex];
		
		availCharPic = GlobalImgRepo.getClassTextures(cClass, cGen);
		// With no pictures, Range(0, 0) yields 0, and changeImage then falls back to the dummy.
		imageIndex = UnityEngine.Random.Range(0, availCharPic.Count);
		changeImage(null);
		updateAvatar();
		updateMinMax();
		if (reroll)
			rerollBaseValues();
	}
	
	/// <summary>
	/// Applies picture index newimage, where -1 means the gender-specific dummy, and returns false
	/// only for an index past the end. When a pc exists, its picture id and texture are updated
	/// along with the preview.
	/// </summary>
	private bool updateImage(int newimage) {
		if (newimage >= availCharPic.Count)
			return false;
		imageIndex = newimage;
		Debug.Log("setting imageIndex to " + imageIndex + ", availCharPic is " + KGFUtility.JoinToString(availCharPic, ", "));
		Debug.Log("availCharPic.Count is " + availCharPic.Count);
		if(bca != null) {
			bca.serializeSetup();
		}
		// display the right picture - either dummy or whatever the current one is
		if (pc != null) {
			if (imageIndex == -1) {
				pc.charpicTex = GlobalImgRepo.Get("images/dummy_" + ((cGen == Gender.w) ? "fe" : string.Empty) + "male", false);
				pc.charpic = "dummy";
			} else {
				pc.charpic = availCharPic[imageIndex];
				pc.charpicTex = GlobalImgRepo.Get(availCharPic[imageIndex], cGen);
			}
			charImage.mainTexture = pc.charpicTex;
		} else {
			if (imageIndex == -1)
				charImage.mainTexture = GlobalImgRepo.Get("images/dummy_" + ((cGen == Gender.w) ? "fe" : string.Empty) + "male", false);
			else
				charImage.mainTexture = GlobalImgRepo.Get(availCharPic[imageIndex], cGen);
		}
		return true;
	}
	/// <summary>
	/// Once the dummy (-1) is set it stays until updateClass picks a new index. With several
	/// pictures it moves one step with wrap-around: a sender named BtPrevious steps back, while
	/// null or any other sender steps forward. For example, with 3 pictures at index 2, forward
	/// gives 0.
	/// </summary>
	private void changeImage(GameObject sender) {
		if (imageIndex == -1)
			return; // dummy
		if (availCharPic.Count == 0) {
			updateImage(-1);
			return; // dummy
		} else if (availCharPic.Count == 1) {
			updateImage(0);
			return; // soley availavle pic
		} else {
			// find next/prev charpic for class. If none available, use dummy
			int dir = 1;
			if ((sender != null) && (sender.name == "BtPrevious"))
				dir = -1;
			int oldindex = imageIndex;
			int newindex = imageIndex + dir;
			// Indices are wrapped into range before updateImage is called, so it succeeds and the
			// loop ends on its first pass.
			while (oldindex != newindex) {
				if (newindex >= availCharPic.Count)
					newindex = 0;
				if (newindex < 0)
					newindex = availCharPic.Count-1;
				if (updateImage(newindex))
					break;
			}
			if (oldindex == newindex)
				updateImage(-1);
		}
	}
	
	/// <summary>
	/// Re-randomizes the avatar's accessories, but only when an avatar exists.
	/// </summary>
	public void regenCharacter() {
		if (vischar != null) {
			bca.generateWithSanity();
		}
	}
	
	/// <summary>
	/// Replaces the preview model with the class and gender prefab from Resources/battle. The
	/// collider, battle behaviour and root motion are switched off so the model takes no hits and
	/// animations do not move it. Weapon and shield stay off before its look is generated.
	/// </summary>
	private void updateAvatar() {
		CharacterClass cC = cClass;
		// update vischar
		if (vischar != null) {
			GameObject.Destroy(vischar);
		}
		GameObject prefab = Resources.Load("battle/"+cC.battlechar(cGen), typeof(GameObject)) as GameObject;
		if (prefab == null) {
			Debug.LogError("Failed loading Battlechar for class " + cC.id + ": battle/"+cC.battlechar(cGen) + " is null");
		}
		vischar = NGUITools.AddChild(vischarParent, prefab);
		vischar.collider.enabled = false;
		vischar.GetComponent<BattleCharBehaviour>().enabled = false;
		vischar.GetComponent<Animator>().applyRootMotion = false;
		bca = vischar.GetComponent<BattleCharAccessory>();
		bca.hasWeapon = false;
		bca.hasShield = false;
		bca.generateWithSanity();
		
	}
	
	/// <summary>
	/// A first positive value of 2 or more means an earlier roll filled the entries, so base values
	/// are rolled again into a fresh pc. Both sides are made unclickable, and the positive numbers
	/// are offered first.
	/// </summary>
	private void initNewRoll() {
			if (positiveVals[0].cVal >= 2)
				rerollBaseValues();
			
			btExchange.isEnabled = false;
			
			inRollState = true;
			inPosState = true;
			updateRollstateVals();
			makeClickable(false, false);
			makeClickable(false, true);
			attribsToGo = positiveVals.Length;
			rollNextNumber();
	}
	/// <summary>
	/// In the positive phase the positives show -1 (unassigned) and the negatives 0; in the
	/// negative phase the negatives show -1. Only the side being rolled is active, and outside
	/// rolling both are.
	/// </summary>
	private void updateRollstateVals() {
		for (int i=0; i<positiveAttr.Length; i++) {
			if (inPosState && inRollState)
				positiveVals[i].cVal = -1;
			positiveVals[i].isActive = inPosState || !inRollState;
		}
		for (int i=0; i<negativeAttr.Length; i++) {
			if (inRollState)
				negativeVals[i].cVal = inPosState ? 0 : -1;
			negativeVals[i].isActive = !inPosState || !inRollState;
		}
	}
	/// <summary>
	/// When a side is used up, the positive phase switches to seven negative numbers, and the end
	/// of the negative phase finishes the roll through validateChar. Positive numbers are the die
	/// plus 7 and negative ones the die plus 1, so a die of 3 offers 10 or 4.
	/// </summary>
	private void rollNextNumber() {
		if (attribsToGo == 0) {
			if (inPosState) {
				attribsToGo = 7;
				inPosState = false;
				updateRollstateVals();
			} else {
				inRollState = false;
				updateRollstateVals();
				validateChar();
				return;
			}
		}
		rollres = Dice.roll(6);
		if (inPosState) {
			rollres += 7;
			rollResult.text = LanveLio.Loca("chartext_rollpos", rollres).ToUpper();
		} else {
			rollres ++;
			rollResult.text = LanveLio.Loca("chartext_rollneg", rollres).ToUpper();
		}
	}
	private void validateChar() {
		btRoll.targetLabel.text = LanveLio.Loca("chartext_reroll").ToUpper();
		btExchange.isEnabled = true;
		rollResult.text = string.Empty;
		
		copyAttributes();
	}
	/// <summary>
	/// Size includes maxSize because Unity's int Range excludes its upper bound. Weight is stored
	/// times 40 and money times 100, and updateBasevalDisplay divides them back; e.g. size 5 with
	/// weightDelta 3 stores 320 and shows 8. MR and AU hold -99 until copyAttributes computes them,
	/// and are shown as "?".
	/// </summary>
	private void rerollBaseValues() {
		pc = new PlayerCharacter(shortName.text, longName.text);
		pc.klasse = new CharacterClass(cClass);
		pc.attribs["size"].val = UnityEngine.Random.Range(cClass.minSize, cClass.maxSize+1);
		pc.attribs["weight"].val = (pc.attribs["size"].val + cClass.weightDelta)*40;
		pc.attribs["Geld"].val = Dice.roll(6) * 100;
		pc.attribs["LE"].val = cClass.startle.roll();
		if (cClass.candomagic)
			pc.attribs["AE"].val = cClass.startae.roll();
		else
			pc.attribs["AE"].val = 0;
		pc.attribs["MR"].val = -99;
		pc.attribs["AU"].val = -99;
		
		// Gottheit ranges from 0 to 11 and the birthday from 1 to 30.
		pc.attribs["Gottheit"].val = UnityEngine.Random.Range(0, 12);
		pc.birthday = UnityEngine.Random.Range(1, 31);
		copyAttributes();
	}
	/// <summary>
	/// Returns retdefval instead of the number when val equals the placeholder defval.
	/// </summary>
	private string defval(int val, int defval, string retdefval) {
		return (val==defval) ? retdefval : val.ToString();
	}
	private void updateBasevalDisplay() {
		LanveLio local = LanveLio.instance;
		baseValues[0].text = string.Format("{0}\n{1}", pc.attribs["size"].val, pc.attribs["weight"].val/40);
		baseValues[1].text = string.Format("{0}\n{1}\n{2}\n{3}",
				pc.attribs["LE"].val,
				defval(pc.attribs["AE"].val, 0, "-"),
				defval(pc.attribs["AU"].val, -99, "?"),
				defval(pc.attribs["MR"].val, -99, "?")
			);
		baseValues[2].text = string.Format("{0}", pc.attribs["Geld"].val/100);
		
		// Gottheit is offset by 22 to select the GodChoice whose gifts are listed, so Gottheit 0
		// gives 22.
		GodChoice godChoice = (GodChoice)(pc.attribs["Gottheit"].val+22);
		var gifts = GlobalSettings.godgift.gifts[godChoice];
		
		string godStr = string.Format("{0}.\n", pc.birthday);
		string godStrCaption = local.Get("text_"+((int)godChoice)) + "\n";
		// Each gift adds one value line and one caption line, and positive values get a sign, e.g.
		// 2 becomes "+2".
		foreach (GlobalSettings.GodGift.Gift g in gifts) {
			int val = g.val;
			godStr += ((val>0) ? "+"+val.ToString() : val.ToString()) + "\n";
			try {
				switch (g.type) {
				case ModifierType.skill:
				case ModifierType.weaponskill:
					godStrCaption += SkillDefinition.skills[g.id].getLoca() + "\n";
					break;
				case ModifierType.spell:
					godStrCaption += ((SkillType)SkillDefinition.magicskills[g.id]).getLoca() + "\n";
					break;
				default:
					godStrCaption += g.id + "\n";
					break;
				}
			} catch (KeyNotFoundException) {
				Debug.LogWarning("Key "+g.id+" not found");
				godStrCaption += g.id + "\n";
			}
		}
		baseValues[3].text = godStr;
		baseCaptions[3].text = godStrCaption;
	}
	
	private void makeClickable(bool clickable, bool positives) {
		if (positives) {
			for (int i=0; i< positiveAttr.Length; i++)
				positiveVals[i].isClickable = clickable;
		} else {
			for (int i=0; i<negativeAttr.Length; i++)
				negativeVals[i].isClickable = clickable;
		}
	}
	
	/// <summary>
	/// Save is enabled only when every positive is at least 8, every negative at least 2, all
	/// entries are valid, and no roll or exchange is running. Unplaced entries (0 or -1) therefore
	/// keep it off. AU and MR are computed only once their source attributes are above 0.
	/// </summary>
	private void copyAttributes() {
		bool enable = true;
		for (int i=0; i<positiveAttr.Length; i++) {
			pc.attribs[positiveAttr[i]].val = positiveVals[i].cVal;
			if (pc.attribs[positiveAttr[i]].val < 8 || !positiveVals[i].isValid)
				enable = false;
		}
		for (int i=0; i<negativeAttr.Length; i++) {
			pc.attribs[negativeAttr[i]].val = negativeVals[i].cVal;
			if (pc.attribs[negativeAttr[i]].val < 2 || !negativeVals[i].isValid)
				enable = false;
		}
		if (pc.attribs["KK"].val > 0 && pc.attribs["GE"].val > 0)
			pc.calculateAU();
		if (pc.attribs["MU"].val > 0 && pc.attribs["KL"].val > 0
		    && pc.attribs["IN"].val > 0 && pc.attribs["AG"].val > 0)
			pc.attribs["MR"].val = pc.calculateMR();
		pc.geschlecht = cGen;
		pc.charpic = (imageIndex == -1) ? "dummy" : availCharPic[imageIndex];
		pc.attribs["Level"].val = 0;
		btSave.isEnabled = enable && !inRollState && inExchangeState<0;
		updateBasevalDisplay();
	}
	
	
	/// <summary>
	/// The first step fixes the direction. Raising a positive (+1) is paid for by raising two
	/// negatives, while lowering a negative (-1) is followed by lowering a second negative and then
	/// one positive. A step that would cross the configured limits shows a warning and leaves the
	/// state unchanged. After the third step the buttons return and the exchange ends.
	/// </summary>
	private void doExchange(int chosenentry) {
		//exchange attribs now!
		if (inExchangeState < 0) {
			return;
		}
		if (inExchangeState == 0)
			if (inPosState)
				exchangeDelta = 1;
			else
				exchangeDelta = -1;
		if (inPosState) {
			if (positiveVals[chosenentry].cVal+exchangeDelta > GlobalSettings.charset.gen.maxpos) {
				Messagebox.showWarn(LanveLio.Loca("chartext_posmax", GlobalSettings.charset.gen.maxpos));
				return;
			} else if (positiveVals[chosenentry].cVal+exchangeDelta < GlobalSettings.charset.gen.minpos) {
				Messagebox.showWarn(LanveLio.Loca("chartext_posmin", GlobalSettings.charset.gen.minpos));
				return;
			} else {
				positiveVals[chosenentry].cVal += exchangeDelta;
				makeClickable(false, true);
				makeClickable((inExchangeState==0), false);
				inPosState = false;
				inExchangeState ++;
			}
		} else {
			if (negativeVals[chosenentry].cVal+exchangeDelta < GlobalSettings.charset.gen.minneg) {
				Messagebox.showWarn(LanveLio.Loca("chartext_negmin", GlobalSettings.charset.gen.minneg));
				return;
			} else if (negativeVals[chosenentry].cVal+exchangeDelta > GlobalSettings.charset.gen.maxneg) {
				Messagebox.showWarn(LanveLio.Loca("chartext_negmax", GlobalSettings.charset.gen.maxneg));
				return;
			} else {
				negativeVals[chosenentry].cVal += exchangeDelta;
				if (inExchangeState==0) {
					makeClickable(false, true);
				} else if (inExchangeState == 1 && exchangeDelta==-1) {
					makeClickable(false, false);
					makeClickable(true, true);
					inPosState = true;
				}
				inExchangeState ++;
			}
		}
		
		// The prompt key depends on the direction and on whether the last step (state 2) is next.
		if (inExchangeState < 3) {
			string key = "chartext_enhance"+((exchangeDelta==-1) ? "neg" : "pos")+((inExchangeState==2) ? "2" : string.Empty);
			rollResult.text = LanveLio.Loca(key);
		} else {
			rollResult.text = string.Empty;
			btExchange.isEnabled = true;
			btRoll.isEnabled = true;
			inExchangeState = - 1;
			makeClickable(false, false);
		}
		copyAttributes();
	}
	
	/// <summary>
	/// At exchange step 0, a code from the other side flips inPosState and retries, so the first
	/// click chooses the direction; the outer call then does nothing because its index stays -1.
	/// While rolling, the waiting number goes to the clicked entry and the next one is rolled.
	/// Clicks on the other side are ignored.
	/// </summary>
	public void entryClicked (string attrib) {
		int chosenentry = -1;
		string[] attrArr = inPosState ? positiveAttr : negativeAttr;
		oneEntry[] entryArr = inPosState ? positiveVals : negativeVals;
		for (int i=0; i< attrArr.Length; i++) {
			if (attrArr[i] == attrib) {
				chosenentry = i;
				break;
			}
		}
		if (chosenentry == -1 && inExchangeState == 0) {
			inPosState = !inPosState;
			entryClicked(attrib);
		}
		if (inRollState) {
			if (chosenentry != -1) {
				entryArr[chosenentry].cVal = rollres;
				copyAttributes();
				attribsToGo --;
				rollNextNumber();
			}
		} else if (inExchangeState >= 0 && chosenentry != -1) {
			doExchange(chosenentry);
		}
	}
	
	public void OnRoll() {
		if (btRoll.isEnabled)
			initNewRoll();
	}
	
	/// <summary>
	/// An exchange can start only after rolling and when none is running. Raising needs a positive
	/// below maxpos plus 2 points of upward room among the negatives. Lowering needs 2 points of
	/// downward room among the negatives plus a positive above minpos. Only the sides of a possible
	/// direction become clickable.
	/// </summary>
	public void OnExchange() {
		if (!inRollState && inExchangeState==-1 && btExchange.isEnabled) {
			bool canImprovePos = true;
			bool canImproveNeg = true;
			if (!checkPositiveCanImprove(true) || !checkNegativeCanImprove(true))
				canImprovePos = false;
			if (!checkPositiveCanImprove(false) || !checkNegativeCanImprove(false))
				canImproveNeg = false;
			if (!canImproveNeg && !canImprovePos) {
				Messagebox.showWarn("chartext_cantimprovefurther");
				return;
			}
			
			btRoll.isEnabled = false;
			btExchange.isEnabled = false;
			inExchangeState = 0;
			rollResult.text = LanveLio.Loca("chartext_enhancewhich");
			makeClickable(canImprovePos, true);
			makeClickable(canImproveNeg, false);
		}
	}
	/// <summary>
	/// Checks if the positive attribs can be improved in a certain direction
	/// </summary>
	/// <returns>
	/// True if at least one attrib can be improved
	/// </returns>
	/// <param name='up'>
	/// true: increase attribs, false: decrease attribs
	/// </param>
	private bool checkPositiveCanImprove(bool up) {
		foreach (string attr in positiveAttr) {
			if ((up && pc.attribs[attr].val < GlobalSettings.charset.gen.maxpos) || 
				(!up && pc.attribs[attr].val > GlobalSettings.charset.gen.minpos))
				return true;
		}
		return false;
	}
	/// <summary>
	/// Checks if the negative attribs can be improved in a certain direction
	/// </summary>
	/// <returns>
	/// True if at least two attribs can be improved
	/// </returns>
	/// <param name='up'>
	/// True: increase attribs, false: decrease attribs
	/// </param>
	private bool checkNegativeCanImprove(bool up) {
		int total = 0;
		foreach (string attr in negativeAttr) {
			int delta;
			if (up)
				delta = GlobalSettings.charset.gen.maxneg - pc.attribs[attr].val;
			else
				delta = pc.attribs[attr].val - GlobalSettings.charset.gen.minneg;
			// Room is summed across attributes, so two steps can come from one attribute or one
			// step each from two.
			total += delta;
			if (total >= 2)
				return true;
		}
		return false;
	}
	/// <summary>
	/// Shows the class schools in a dialog and maps the chosen position back to its key through
	/// schoolid, then runs OnSave again. A negative result leaves the school unset and saves
	/// nothing.
	/// </summary>
	private void chooseSchool() {
		List<string> schoolNames = new List<string>();
		List<int> schoolid = new List<int>();
		foreach (int i in cClass.schools.Keys) {
			schoolNames.Add(cClass.schools[i]);
			schoolid.Add(i);
		}
		Dialog.show(cClass.schooltext, string.Empty, string.Empty, schoolNames.ToArray(), (int resid) => {
			if (resid >= 0) {
				pc.klasse.school = schoolid[resid];
				OnSave();
			}
		}, false);
	}
	
	public void OnLoad() {
		CharLoadScreen.show();
	}
	
	public void OnNew() {
		newCharacter();
	}
	
	/// <summary>
	/// School 0 counts as none chosen, so classes with schools detour through chooseSchool first.
	/// The current LE, AE and AU start at their maximums. A successful save starts a new character,
	/// while an RPGException is shown and the current character is kept.
	/// </summary>
	public void OnSave() {
		if (!btSave.isEnabled) {
			return;
		}
		
		if (pc.klasse.school==0 && cClass.hasschool) {
			chooseSchool();
			return;
		}
		
		pc.shortname = shortName.text;
		pc.longname = longName.text;
		pc.charsetup = bca.serializeSetup();
		
		cClass.initSkillsAndSpells(pc);
		cClass.initInventory(pc);
		
		pc.attribs["cLE"].val = pc.attribs["LE"].val;
		pc.attribs["cAE"].val = pc.attribs["AE"].val;
		pc.attribs["cAU"].val = pc.attribs["AU"].val;
		
		try {
			pc.saveCharacter();
			Messagebox.show(LanveLio.Loca("chartext_savednew", pc.shortname));
			newCharacter();
		} catch (RPGException e) {
			Messagebox.showWarn(e.Message);
		}
	}
	
	#region WindowControl implementation
	/// <summary>
	/// Closes a visible load screen first, then shows this window and resets it to a new random
	/// character.
	/// </summary>
	public override void showWindow ()
	{
		if (CharLoadScreen.mInst.isVisible) {
			CharLoadScreen.mInst.closeLoadScreen();
		}
		base.showWindow ();
		MusicControl.PlayAmbient("chargen");
		initializeView();
	}
	#endregion
	
	public static void show()
	{
	    mInst.showWindow();
	}
}
