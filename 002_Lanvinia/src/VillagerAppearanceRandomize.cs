/*
 * Randomizes a villager's look by choosing indices for body shape, face, eyes, skin, hair,
 * clothes, beard and seven optional part groups. It then applies those indices by activating
 * objects, assigning materials and setting blend-shape weights. GenerateValues only fills the
 * public fields. ApplyValues reads the fields and ends by calling UpdateSerializedString, so the
 * hex string tracks what was last applied. ApplySerializedString reverses that encoding and
 * reapplies it, so a saved look can be restored.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

[ExecuteInEditMode]
public class VillagerAppearanceRandomize : MonoBehaviour {

	/// <summary>
	/// When true, OnEnable rolls a new look before applying it; when false, it reapplies the values
	/// already stored in the fields below.
	/// </summary>
	public bool randomizeOnStart = true;

	public bool isFemale;

	public SkinnedMeshRenderer[] faceStuff;
	public SkinnedMeshRenderer[] bodyStuff;
	public SkinnedMeshRenderer[] bodyCorrectionStuff;
	public SkinnedMeshRenderer[] clothset01;
	public SkinnedMeshRenderer[] clothset02;
	public SkinnedMeshRenderer[] weapons;
	public SkinnedMeshRenderer[] hairHelmet;
	public SkinnedMeshRenderer[] hairNormal;
	public SkinnedMeshRenderer[] hairAddon;
	public SkinnedMeshRenderer[] beard;

	public GameObject[] activateOneOf1;
	public GameObject[] activateOneOf2;
	public GameObject[] activateOneOf3;
	public GameObject[] activateOneOf4;
	public GameObject[] activateOneOf5;
	public GameObject[] activateOneOf6;
	public GameObject[] activateOneOf7;

	/// <summary>
	/// Holds the chosen index for each activateOneOf group, from slot 0 for activateOneOf1 to slot
	/// 6 for activateOneOf7; ApplyValues and the serializer both expect exactly seven entries.
	/// </summary>
	public int[] whichOneOf = new int[7];
	
	public SkinnedMeshRenderer helmet;
    public SkinnedMeshRenderer baseHair;
	public SkinnedMeshRenderer head;
    public SkinnedMeshRenderer eyes;
    public SkinnedMeshRenderer beardBase;

    public Material[] materialHair;
    public Material[] materialHairBase;
	public Material[] materialBeard;
    public Material[] materialBeardBaseLong;
    public Material[] materialBeardBase;

    public Material[] materialCloth01;
	public Material[] materialCloth02;
	public Material[] materialEyes;
	public int[] materialEyeWeights;
    public Material[] materialSkin;

	/// <summary>
	/// Number of face blend shapes, named face01 through face15; every face index stays below 16,
	/// so it fits in one hex character of the serialized string.
	/// </summary>
	private int facecount = 15;

    public bool armed;
    public bool hasHelmet;
    /// <summary>
    /// Ranges from -1 to 1: a negative value drives the fatness blend shapes and a positive value
    /// drives the strongness ones, each scaled to 0..100.
    /// </summary>
    public float fatorstrong;
    public int whichface;
    public int whicheyes;
    public int whichskin;
    public int whichhair;
    public int whichcloth1;
    public int whichcloth2;
    public int whichhaircolor;
    public int whichbeard;

    public bool regenNow;
    public bool applyNow;
    public bool applySerializedNow;
    public bool fill;
    /// <summary>
    /// Twenty hex characters, written by UpdateSerializedString and read by ApplySerializedString.
    /// </summary>
    public string serializedString;

    private SkinnedMeshRenderer[] all;

    void OnEnable() {
        if (randomizeOnStart) {
            // Unassigned arrays make GenerateValues throw NullReferenceException, which is
            // swallowed so that ApplyValues still runs with whatever values the fields already
            // hold.
            try {
                GenerateValues();
            }
            catch (System.NullReferenceException) { }
        }
        ApplyValues();
    }

	void EnableSet(SkinnedMeshRenderer[] l, bool enabled) {
		foreach(SkinnedMeshRenderer s in l) {
			s.gameObject.SetActive(enabled);
		}
	}

    /// <summary>
    /// Activates only the element at id and deactivates the rest; an id outside the array leaves
    /// every element inactive.
    /// </summary>
    void EnableOneOfSet(SkinnedMeshRenderer[] l, int id) {
        for (int s = 0; s < l.Length; s++) {
            l[s].gameObject.SetActive(s == id);
        }
    }
    /// <summary>
    /// Works like the renderer overload but skips null slots, so a group may contain gaps.
    /// </summary>
    void EnableOneOfSet(GameObject[] l, int id) {
        for (int s = 0; s < l.Length; s++) {
            if(l[s] != null) {
                l[s].SetActive(s == id);
            }
        }
    }


    /// <summary>
    /// For each renderer, maps blend-shape name to index, so lookups by name don't scan the mesh
    /// every time.
    /// </summary>
    Dictionary<SkinnedMeshRenderer, Dictionary<string, int>> blendShapes;
    void InitBlendShapeNames(SkinnedMeshRenderer smr) { // cache blend shape names
        if (blendShapes == null) {
            blendShapes = new Dictionary<SkinnedMeshRenderer, Dictionary<string, int>>(20);
        }
        if (!blendShapes.ContainsKey(smr)) {
            var m = smr.sharedMesh;
            // Built from sharedMesh; if a mesh has two blend shapes with the same name, Add
            // throws.
            blendShapes[smr] = new Dictionary<string, int>(m.blendShapeCount);
            for (int i = 0; i < m.blendShapeCount; i++)
            {
                blendShapes[smr].Add(m.GetBlendShapeName(i),i);
            }
        }
    }

    /// <summary>
    /// Sets bsname on every renderer in l and fills the cache on first use; renderers whose mesh
    /// lacks that shape are skipped silently.
    /// </summary>
    void SetBlendParameter(SkinnedMeshRenderer[] l, string bsname, float val) {
        foreach(SkinnedMeshRenderer s in l) {
            if(blendShapes == null || !blendShapes.ContainsKey(s)) {
                InitBlendShapeNames(s);
            }
            int bs = -1;
            if(blendShapes[s].TryGetValue(bsname, out bs)) {
                s.SetBlendShapeWeight(bs, val);
            }
        }
    }

    void SetMaterial(SkinnedMeshRenderer[] l, Material mat) {
        foreach(var r in l) {
            r.material = mat;
        }
    }

	public void RandomizeNow() {
		GenerateValues();
		ApplyValues();
	}

    /// <summary>
    /// Example: fatorstrong -0.4 gives fatness 40 and strongness 0, and 0.7 gives strongness 70 and
    /// fatness 0. The opposite shape is zeroed so that weights from an earlier look don't mix in.
    /// </summary>
    void ApplyFatOrStrong(float fatorstrong) {
		float v = fatorstrong * 100f;
        if (fatorstrong < 0) {
            SetBlendParameter(bodyStuff, "fatness", Mathf.Abs(v));
            SetBlendParameter(bodyStuff, "strongness", 0f);

            SetBlendParameter(clothset01, "fatness", Mathf.Abs(v));
            SetBlendParameter(clothset01, "strongness", 0f);

            SetBlendParameter(clothset02, "fatness", Mathf.Abs(v));
            SetBlendParameter(clothset02, "strongness", 0f);

            SetBlendParameter(bodyCorrectionStuff, "fatness", Mathf.Abs(v));
            SetBlendParameter(bodyCorrectionStuff, "strongness", 0f);
            SetBlendParameter(bodyCorrectionStuff, "fatness_correction", Mathf.Abs(v));
		} else {
            SetBlendParameter(bodyStuff, "fatness", 0);
            SetBlendParameter(bodyStuff, "strongness", v);

            SetBlendParameter(clothset01, "strongness", v);
            SetBlendParameter(clothset01, "fatness", 0);

            SetBlendParameter(clothset02, "strongness", v);
            SetBlendParameter(clothset02, "fatness", 0);

            SetBlendParameter(bodyCorrectionStuff, "fatness", 0);
            SetBlendParameter(bodyCorrectionStuff, "strongness", v);
            SetBlendParameter(bodyCorrectionStuff, "fatness_correction", 0);
		}
	}

    /// <summary>
    /// Picks an index with probability proportional to its weight. Example: weights {3,1} sum to 4,
    /// so Random.Range returns 0..3; values 0 to 2 return index 0 and 3 returns index 1. A zero
    /// total falls through to the last index.
    /// </summary>
    int weightedRandom(int[] weights) {
        int weightsum = 0;
        foreach(int i in weights) {
            weightsum += i;
        }
        int random = Random.Range(0, weightsum);
        weightsum = 0;
        for (int i = 0; i < weights.Length; i++) {
            weightsum += weights[i];
            if(random < weightsum) {
                return i;
            }
        }
        return weights.Length-1;
    }

    /// <summary>
    /// Integer Random.Range excludes its upper bound, so each index lands inside its array, and an
    /// empty array yields 0.
    /// </summary>
    void GenerateValues() {
        if (weapons.Length > 0) {
            // About one villager in three carries weapons, and only if weapon renderers exist.
            armed = Random.Range(0.0f, 1.0f) < 0.33f;
        } else {
            armed = false;
        }

        // About half of armed villagers wear a helmet; unarmed villagers never do.
        hasHelmet = armed && (Random.Range(0.0f, 1.0f) < 0.5f);
        fatorstrong = Random.Range(-1.0f, 1.0f);
        whichface = Random.Range(0, facecount);
        whicheyes = weightedRandom(materialEyeWeights);
        whichskin = Random.Range(0, materialSkin.Length);
        // Draws the hair index from whichever array ApplyValues will use for this helmet state.
        whichhair = Random.Range(0, hasHelmet ? hairHelmet.Length : hairNormal.Length);
        whichcloth1 = Random.Range(0, materialCloth01.Length);
        whichcloth2 = Random.Range(0, materialCloth02.Length);
        whichhaircolor = Random.Range(0, materialHair.Length);
        whichbeard = Random.Range(0, beard.Length);

        
        whichOneOf = new int[7];
        whichOneOf[0] = Random.Range(0, activateOneOf1.Length);
        whichOneOf[1] = Random.Range(0, activateOneOf2.Length);
        whichOneOf[2] = Random.Range(0, activateOneOf3.Length);
        whichOneOf[3] = Random.Range(0, activateOneOf4.Length);
        whichOneOf[4] = Random.Range(0, activateOneOf5.Length);
        whichOneOf[5] = Random.Range(0, activateOneOf6.Length);
        whichOneOf[6] = Random.Range(0, activateOneOf7.Length);
        
        // For male villagers, these two combinations of optional parts are rejected by rerolling
        // the whole set through a recursive call.
        if(!isFemale && whichOneOf[0] == 0 && whichOneOf[5] == 1) { GenerateValues(); }
        if (!isFemale && whichOneOf[0] == 1 && whichOneOf[4] == 2 && fatorstrong<0) { GenerateValues(); }

        // Female villagers copy the group-2 choice into group 4, so both groups show the same
        // index.
        if(isFemale) {
            whichOneOf[3] = whichOneOf[1];
        }
    }

    /// <summary>
    /// Runs after the fields are set, whether by GenerateValues, ApplySerializedString or the
    /// inspector; an index past the end of its array throws here.
    /// </summary>
    void ApplyValues() {
        EnableSet(weapons, armed);
        // An armed villager without a helmet has the helmet object hidden; every other case leaves
        // the helmet object as it is.
        if(armed && !hasHelmet) {
            helmet.gameObject.SetActive(false);
        }
        ApplyFatOrStrong(fatorstrong);

        for (int i = 0; i < facecount; i++)
        {
            // Only the chosen face gets full weight 100 and all others get 0; for example,
            // whichface 3 sets face04 to 100.
            SetBlendParameter(faceStuff, string.Format("face{0:D2}",i+1), i == whichface ? 100f : 0f);
        }

        if (eyes != null) {
            eyes.material = materialEyes[whicheyes];
        }

        SetMaterial(bodyStuff, materialSkin[whichskin]);

        // With a helmet, whichhair indexes hairHelmet, and normal hair, add-ons and base hair are
        // hidden. Without a helmet, whichhair indexes both hairNormal and hairAddon, so those two
        // arrays share one index.
        if (hasHelmet) {
            EnableOneOfSet(hairHelmet, whichhair);
            EnableSet(hairNormal, false);
            EnableSet(hairAddon, false);
            if (baseHair != null) {
                baseHair.gameObject.SetActive(false);
            }
            hairHelmet[whichhair].material = materialHair[whichhaircolor];
        } else {
            EnableOneOfSet(hairNormal, whichhair);
            EnableOneOfSet(hairAddon, whichhair);
            EnableSet(hairHelmet, false);
            if (baseHair != null) {
                baseHair.gameObject.SetActive(true);
                baseHair.material = materialHair[whichhaircolor];
            }
            hairNormal[whichhair].material = materialHair[whichhaircolor];
        }

        EnableSet(clothset01, true);
        EnableSet(clothset02, true);
        SetMaterial(clothset01, materialCloth01[whichcloth1]);
        SetMaterial(clothset02, materialCloth02[whichcloth2]);

        // A whichbeard past the end of the array, or an empty beard array, hides every beard.
        if (whichbeard < beard.Length) {
            EnableOneOfSet(beard, whichbeard);

            // A beard whose object name contains "base" uses the short base materials and is
            // hidden when no material exists for the hair color; any other beard also shows
            // beardBase with the long base material.
            if(beard[whichbeard].name.Contains("base")) {
                if(materialBeardBase.Length > whichhaircolor) {
                    beard[whichbeard].material = materialBeardBase[whichhaircolor];
                }
                else {
                    beard[whichbeard].gameObject.SetActive(false);
                }
            } else {
                beard[whichbeard].material = materialBeard[whichhaircolor];
                beardBase.gameObject.SetActive(true);
                beardBase.material = materialBeardBaseLong[whichhaircolor];
            }
        } else {
            EnableSet(beard, false);
        }

        EnableOneOfSet(activateOneOf1, whichOneOf[0]);
        EnableOneOfSet(activateOneOf2, whichOneOf[1]);
        EnableOneOfSet(activateOneOf3, whichOneOf[2]);
        EnableOneOfSet(activateOneOf4, whichOneOf[3]);
        EnableOneOfSet(activateOneOf5, whichOneOf[4]);
        EnableOneOfSet(activateOneOf6, whichOneOf[5]);
        EnableOneOfSet(activateOneOf7, whichOneOf[6]);

        UpdateSerializedString();
    }

    void UpdateSerializedString() {
        // Maps -1..1 to 0..65534 to fill four hex digits; for example, 0.5 gives floor(1.5 *
        // 32767) = 49150, written as BFFE. Next come the helmet flags (armed 2 plus helmet 1),
        // eight single-digit indices and seven group indices, for 20 characters in all when each
        // index is below 16.
        int fatorstrong2 = Mathf.FloorToInt((fatorstrong + 1.0f) * 32767.0f);
        int helmetflags = (armed ? 2 : 0) + (hasHelmet ? 1 : 0);
        serializedString = string.Format("{0:X04}{1:X}{2:X}{3:X}{4:X}{5:X}{6:X}{7:X}{8:X}{9:X}", fatorstrong2, helmetflags, whichface, whicheyes, whichskin, whichhair, whichcloth1, whichcloth2, whichhaircolor, whichbeard);
        for (int i = 0; i < 7; i++) {
            serializedString += whichOneOf[i].ToString("X");
        }
    }

    /// <summary>
    /// Inverse of UpdateSerializedString: a string that isn't exactly 20 characters is ignored, and
    /// a character that fails to parse as hex leaves its field unchanged. Decoding BFFE gives 49150
    /// / 32767 - 1, about 0.49998, so the round trip is close but not exact.
    /// </summary>
    public void ApplySerializedString(string which) {
        if(which.Length != 20) {
            return;
        }
        int pos = 0;
        int parsed = 0;
        if(int.TryParse(which.Substring(0, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed)) {
            fatorstrong = (float)(parsed / 32767.0f) - 1.0f;
        }
        // pos advances one character per field, in the order UpdateSerializedString writes them.
        pos = 4;

        if(int.TryParse(which.Substring(pos++, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed)) {
            // Bit 1 is armed and bit 0 is the helmet, matching helmetflags.
            armed = (parsed & (1 << 1)) > 0;
            hasHelmet = (parsed & (1 << 0)) > 0;
        }
        
        if(int.TryParse(which.Substring(pos++, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed)) {
            whichface = parsed;
        }
        
        if(int.TryParse(which.Substring(pos++, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed)) {
            whicheyes = parsed;
        }
        
        if(int.TryParse(which.Substring(pos++, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed)) {
            whichskin = parsed;
        }
        
        if(int.TryParse(which.Substring(pos++, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed)) {
            whichhair = parsed;
        }
        
        if(int.TryParse(which.Substring(pos++, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed)) {
            whichcloth1 = parsed;
        }
        
        if(int.TryParse(which.Substring(pos++, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed)) {
            whichcloth2 = parsed;
        }
        
        if(int.TryParse(which.Substring(pos++, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed)) {
            whichhaircolor = parsed;
        }

        if(int.TryParse(which.Substring(pos++, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed)) {
            whichbeard = parsed;
        }

        for (int i = 0; i < 7; i++) {
            if(int.TryParse(which.Substring(pos++, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed)) {
                whichOneOf[i] = parsed;
            }
        }
        // Indices aren't range-checked before ApplyValues, so a string saved from a villager with
        // larger part arrays can throw there.
        ApplyValues();
    }
}
