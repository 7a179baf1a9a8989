/*
 * Gives a character one durable effect: a private clone of a template looked up by intname in the
 * static repo, with optional JavaScript behaviour run in a Jurassic engine. Assigning intname
 * clones the template and, when the template has a script, builds a fresh engine and binds this
 * instance's host methods as global functions, so the script acts on the owning character pc.
 * Script hooks such as OnAdd, OnRemove and interval callbacks go through enginecall. Before
 * saving, doSave copies registered script globals into globalvars. After loading, doLoad writes
 * customeff back into the template mods and pushes globalvars back into the engine, so pc must be
 * set by then.
 */
using System;
using System.Collections.Generic;

using Xml=System.Xml;

using UnityEngine;

using Jurassic;
using Jurassic.Library;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// Holds the per-instance state that differs from its repo template: timing, followup, the
	/// known flag, modifier overrides, script globals and interval timers.
	/// </summary>
	[Serializable]
	public class DurableEffect : Effect {
		/// <summary>
		/// Jurassic's SetGlobalFunction needs a concrete delegate type, so each delegate here
		/// matches the signature of one host method registered in initScriptEngine.
		/// </summary>
		protected delegate void DoubleString(string param1, string param2);
		protected delegate void StringDouble(string s1, double i1);
		protected delegate void StringInt(string s1, int i1);
		protected delegate void SingleString(string param);
		protected delegate void SingleInt(int param);

		protected delegate double GetDouble();
		protected delegate int GetInt();
		protected delegate int DoubleToInt(double i1);
		protected delegate DurableEffect.Dings FreeParams(ObjectInstance param);
		protected delegate void FreeParamsIn(ObjectInstance param);
		protected delegate string StringReturn();
		protected delegate int FreeParamsIntReturn(ObjectInstance param);
		protected delegate int StringIntOut(string i1);
		protected delegate int StringIntInOut(string i1, int i2);
		protected delegate string LangStringReturn(string param, ObjectInstance param2);

		/// <summary>
		/// Maps intname to template and must be filled before any intname is assigned; an unknown
		/// name only logs an error and leaves eff as it was.
		/// </summary>
		public static Dictionary<string, DurableEffectBase> repo;
		/// <summary>
		/// Every read-only property below forwards to this clone, so none of them can be used
		/// before intname has been assigned successfully.
		/// </summary>
		protected DurableEffectBase eff;

		/// <summary>
		/// The owner is not serialized and must be set again after loading, before doLoad runs,
		/// because doLoad reads pc.shortname when there is a script.
		/// </summary>
		[Xml.Serialization.XmlIgnore]
		public Character pc;
		/// <summary>
		/// Only read when the template is a sickness; see known.
		/// </summary>
		private bool _known;

		/// <summary>
		/// Exists only after initScriptEngine; methods that touch it check for a script first.
		/// </summary>
		private ScriptEngine engine;
		/// <summary>
		/// Holds the names registered through registerGlobal and their last saved values; doSave
		/// refreshes them from the engine and doLoad restores them.
		/// </summary>
		public SerializableStringDictionary<object> globalvars;
		/// <summary>
		/// Records every setEffect call so the overrides survive saving and can be reapplied by
		/// doLoad onto freshly cloned template mods.
		/// </summary>
		public SerializableStringDictionary<int> customeff;
		/// <summary>
		/// Stays null until initScriptEngine creates an empty list, so interval calls are only
		/// possible for scripted effects.
		/// </summary>
		public List<DurableEffect.IntervalEntry> intervals;

		/// <summary>
		/// One timer that calls the script global function called name every interval game-time
		/// units.
		/// </summary>
		public class IntervalEntry {
			public float nextcall;
			public string name;
			public float interval;
			public bool needremoval;
			
			public IntervalEntry() {
				name = "";
				// Fallback interval for the parameterless constructor used when entries are
				// rebuilt without values.
				interval = 99;
			}
			public IntervalEntry(string n, float i) {
				name = n;
				interval = i;
				// Scheduling here means the first call comes one full interval after activation,
				// not right away.
				didCall();
			}
			public bool needsCall {
				get {
					// Strictly less than: with nextcall 10 and currentTime 10 the entry is not yet
					// due.
					return nextcall < MCPIF.currentTime;
				}
			}
			public void didCall() {
				// Counts from the current time, not from the old nextcall, so missed periods are
				// not caught up: with interval 5, due at 10 but run at 17, the next call is at 22.
				nextcall = MCPIF.currentTime + interval;
			}
		};

		/// <summary>
		/// Per-instance followup; it overrides the template value and is only taken from the
		/// template while it is still empty.
		/// </summary>
		private string myfollowup = "";
		[System.Xml.Serialization.XmlAttributeAttribute("intname")]
		public override string intname { 
			get { 
				return eff.intname; 
			}
			// Each assignment makes a new clone and, for scripted templates, a new engine, which
			// also resets globalvars and intervals.
			set {
				if(repo.ContainsKey(value)) {
					eff = repo[value].Clone() as DurableEffectBase;
					//copy over followup field, if present
					if(myfollowup == "") {
						myfollowup = eff.followup;
					}
					if(script != "") {
						initScriptEngine();
					}
				}
				else {
					Debug.LogError("Unknown Durable Effect "+value);
				}
			}
		}
		public DurableEffectBase.Type type { get { return eff.type; } }
		public DurableEffectBase.DisplayType disptype { get { return eff.disptype; } }
		public bool isBattleEffect { get { return eff.isBattleEffect; } }
		public string langid { 
			get { 
				if(known) {
					return eff.langid;
				}
				// An unknown sickness shows this generic text id instead of revealing the real
				// one.
				return "chartext_sick";
			}}
		public string followup { get { return myfollowup; } 
			set { myfollowup = value; }
		}
		public string script { get { return eff.script; } }
		public string group { get { return eff.group; } }
		public Dice damage { get { return eff.damage; } }
		public Damagetype damagetype { get { return eff.damagetype; } }
		public int healdiff { get { return eff.healdiff; } }
		public bool cantact { get { return eff.cantact; } }
		public bool cantmove { get { return eff.cantmove; } }
		public bool cantregen { get { return eff.cantregen; } }
		public bool needcarry { get { return eff.needcarry; } }
		public bool hidden { get { return eff.hidden; } }
		public bool iscommon { get { return eff.commonsick; } }
		public bool isunique { get { return eff.unique; } }
		public bool followupunique { 
			get { 
				// Gives false when the followup name is not in the repo.
				return repo.ContainsKey(followup) && repo[followup].unique;
			}
		}
		public bool followupAfterSleep { get { return eff.followupAfterSleep; } }
		public string afterSleepMessage { get { return eff.afterSleepMessage; } }
		// hacky hack so UNKNOWN sickness works
		public bool known { 
			// Only sicknesses can be unknown; with no template or with any other type, the effect
			// counts as known.
			get {
				if(eff == null) {
					return true;
				}
				if(eff.type != DurableEffectBase.Type.sickness) {
					return true;
				}
				return _known;
			}
			set {
				_known = value;
			}
		}

		[Xml.Serialization.XmlIgnore]
		public override SerializableStringDictionary<int> effects { 
			get {
				// Returns the clone's own mods dictionary, so setEffect and doLoad change this
				// instance's values in place.
				return eff.mods;
			}
		}

		[Xml.Serialization.XmlIgnore]
		public SerializableStringDictionary<int> mods { get { return effects; } }

		public override bool TryGetEffect (string name, out int value)
		{
			// Reads only this effect's mods, which include setEffect overrides once they have been
			// written.
			return eff.mods.TryGetValue(name, out value);
		}

		/// <summary>
		/// Used by the XML serializer; eff stays null until the intname attribute is assigned.
		/// </summary>
		public DurableEffect() {
		}

		public DurableEffect(string name) : this(name, null) {
		}

		public DurableEffect(string name, Character owner){
			intervals = null;
			// The owner is set before intname so that a scripted template can publish pc.shortname
			// while its engine is built.
			pc = owner;
			intname = name;
			_known = false;
			myfollowup = eff.followup;
			customeff = new SerializableStringDictionary<int>();
			// Battle effects count their start in rounds of the current battle; outside a battle
			// the start is 0. All other effects count from game time.
			if(eff != null && isBattleEffect) {
				if(MCPIF.cp.inBattle) {
					effectStart = MCPIF.cp.bs.round;
				}
				else {
					effectStart = 0; //no battle -> not effective.
				}
			}
			else {
				effectStart = MCPIF.currentTime;
			}
			if(eff != null) {
				effectDuration = eff.duration;
			}
		}

		// copy only important stuff, keep untouched, plus modifiable stuff
		public DurableEffect(DurableEffect copyfrom) {
			// pc is still null here, so a script engine built by this assignment gets no shortname
			// until doLoad sets it. Followup, the known flag and intervals are not carried over.
			intname = copyfrom.intname;
			effectStart = copyfrom.effectStart;
			effectDuration = copyfrom.effectDuration;
			customeff = new SerializableStringDictionary<int>();
			if(copyfrom.customeff != null) {
				// Entries are copied one by one into a new dictionary, so later setEffect calls on
				// either instance do not reach the other. The copies only reach mods when doLoad
				// runs.
				foreach(string s in copyfrom.customeff.Keys) {
					customeff[s] = copyfrom.customeff[s];
				}
			}
		}

		public virtual bool dontRemoveOnExpire() {
			// These two effects stay on the character when their duration runs out.
			if(intname == "dying" || intname == "dead") {
				return true;
			}
			return false;
		}

		public virtual void OnRemove(bool expire = true) {
			MCPIF.LogDiceroll(string.Format("{0} remove effect {1} {2}",pc.shortname,intname,expire?("expired"):("forced")),ConsoleLogType.effect);
			if(script != "") {
				// The expire flag is passed to the script; a script without an OnRemove function
				// is ignored silently by enginecall.
				enginecall("OnRemove",expire);
			}
		}
		public virtual void OnAdd() {
			if(script != "") {
				enginecall("OnAdd");
			}
		}

		public virtual void doSave() {
			if(script != "") {
				// The keys are copied to a list first, because writing into globalvars while
				// enumerating its own Keys would break the enumeration.
				List<String> keys = new List<string>();
				keys.AddRange(globalvars.Keys);
				foreach(string k in keys) {
					globalvars[k] = engine.GetGlobalValue(k);
				}
			}
		}
		public virtual void doLoad() {
			if(customeff != null) {
				foreach(string s in customeff.Keys) {
					// Each saved override is added or overwritten in the freshly cloned mods, so
					// saved values win over the template's defaults.
					if(!effects.ContainsKey(s)) {
						effects.Add(s,customeff[s]);
					}
					else {
						effects[s] = customeff[s];
					}
				}
			}
			if(script != "") {
				// Relies on globalvars already holding the deserialized values; entries are set as
				// engine globals under the same names.
				foreach(string k in globalvars.Keys) {
					engine.SetGlobalValue(k,globalvars[k]);
				}
				//should be superfluous, but let's make sure
				engine.SetGlobalValue("shortname",pc.shortname);
			}
		}

		public bool hasIntervals {
			get { return intervals != null && intervals.Count > 0; }
		}

		public void executeIntervals() {
			if(intervals != null && intervals.Count > 0) {
				int i = 0;
				// i only advances when nothing was removed, because RemoveAt moves the next entry
				// into slot i: for [A flagged, B], A is removed and B is checked at index 0.
				while(i < intervals.Count) {
					IntervalEntry e = intervals[i];
					// deactivateInterval only sets this flag, so a script that deactivates timers
					// inside its own callback does not change the list while this loop walks it.
					if(e.needremoval) {
						intervals.RemoveAt(i);
					}
					else {
						if(e.needsCall) {
							// The entry is rescheduled before the script runs, so its next due
							// time counts from the start of this call.
							e.didCall();
							enginecall(e.name);
						}
						i++;
					}
				}
			}
		}

		public virtual void enginecall(string funcname, params object[] param) 
		{
			// The parameter text is only used in log messages: for (true, 3), the text ", True, 3"
			// becomes "True, 3" once the leading separator is cut off.
			string parms = "";
			foreach(object o in param) {
				parms = parms+", "+o.ToString();
			}
			if (param.Length > 0) {
				parms = parms.Substring(2);
			}
			try {
				engine.CallGlobalFunction(funcname,param);
			}
			catch(JavaScriptException ex) {
				Debug.LogWarning("Call to "+funcname+"( "+parms+" ) execution error: "+ex);
			}
			catch(InvalidOperationException ex) {
				//assume those to be missing functions
				if(funcname == "OnDialogResult" || funcname == "OnTimePassed" || funcname == "OnRemove" || funcname == "OnAdd") {
					return;
				}
				Debug.LogWarning("Call to "+funcname+"( "+parms+" ) Invalid Operation: "+ex);
			}
		}
	
		/// <summary>
		/// Like enginecall, but every exception is caught and logged, and the caller then gets
		/// default(T), such as 0 or null.
		/// </summary>
		public virtual T enginereturn<T>(string funcname, params object[] param) 
		{
			T val = default(T);
			string parms = "";
			foreach(object o in param) {
				parms = parms+", "+o.ToString();
			}
			if (param.Length > 0) {
				parms = parms.Substring(2);
			}
			try {
				val = engine.CallGlobalFunction<T>(funcname,param);
			}
			catch(JavaScriptException ex) {
				Debug.LogWarning("Call to "+funcname+"( "+parms+" ) execution error: "+ex);
			}
			catch(InvalidOperationException ex) {
				Debug.LogWarning("Call to "+funcname+"( "+parms+" ) Invalid Operation: "+ex);
			}
			catch(Exception ex) {
				Debug.LogError("Error calling "+funcname+"( "+parms+" ): ");
				Debug.LogException(ex);
			}
			return val;
		}

		public virtual void initScriptEngine() {
			// Each call replaces the engine and empties globalvars and intervals, so state from a
			// previous engine is lost unless doLoad restores it.
			engine = new ScriptEngine();
			// Lets scripts work with exposed CLR types.
			engine.EnableExposedClrTypes = true;
			globalvars = new SerializableStringDictionary<object>();
			intervals = new List<IntervalEntry>();
			//because functions are not free..
			engine.SetGlobalFunction("showMessage", new SingleString(showMessage));
			engine.SetGlobalFunction("rollCheck", new FreeParams(rollCheck));
			engine.SetGlobalFunction("dealDamage", new FreeParamsIn(dealDamage));
			engine.SetGlobalFunction("healDamage", new FreeParamsIn(healDamage));
			engine.SetGlobalFunction("getTime", new GetDouble(getTime));
			engine.SetGlobalFunction("addEffect", new FreeParamsIn(addEffect));
			engine.SetGlobalFunction("removeEffect", new FreeParamsIn(removeEffect));
			engine.SetGlobalFunction("hasEffect", new FreeParamsIntReturn(hasEffect));
			engine.SetGlobalFunction("round", new DoubleToInt(round));
			engine.SetGlobalFunction("rollDice", new StringIntOut(rollDice));
			engine.SetGlobalFunction("getCharAttribute", new StringIntInOut(getCharAttribute));
			engine.SetGlobalFunction("getCharEffect", new StringIntOut(getCharEffect));
			engine.SetGlobalFunction("getEffect", new StringIntOut(getEffect));
			engine.SetGlobalFunction("setEffect", new StringInt(setEffect));
			engine.SetGlobalFunction("setFollowup", new SingleString(setFollowup));
			engine.SetGlobalFunction("getFollowup", new StringReturn(getFollowup));
			engine.SetGlobalFunction("setDuration", new SingleInt(setDuration));
			engine.SetGlobalFunction("activateInterval",new StringDouble(activateInterval));
			engine.SetGlobalFunction("deactivateInterval",new SingleString(deactivateInterval));
			engine.SetGlobalFunction("getLangString", new LangStringReturn(getLangString));
			engine.SetGlobalFunction("registerGlobal", new SingleString(registerGlobal));
			engine.SetGlobalFunction("dealPermanentDamage", new StringInt(dealPermanentDamage));
			engine.SetGlobalFunction("canAct", new GetInt(CanCharacterAct));
			engine.SetGlobalFunction("isPlayerChar", new GetInt(GetIsPlayer));
			engine.SetGlobalFunction("getCharSkill", new StringIntOut(GetCharSkill));
			engine.SetGlobalFunction("getCharSpell", new StringIntOut(GetCharSpell));
			engine.SetGlobalFunction("getCharClass", new StringReturn(GetCharClass));
			engine.SetGlobalFunction("getCharSchool", new GetInt(GetCharSchool));
			engine.SetGlobalFunction("getCharUniqueId", new StringReturn(GetCharUniqueId));
			engine.SetGlobalFunction("isCompanion", new GetInt(GetIsCompanion));
			engine.SetGlobalFunction("modifyCharSkill", new StringIntInOut(ModifyCharSkill));
			engine.SetGlobalFunction("modifyCharSpell", new StringIntInOut(ModifyCharSpell));
			engine.SetGlobalFunction("modifyCharAttribute", new StringIntInOut(ModifyCharAttribute));

			if(pc != null) {
				engine.SetGlobalValue("shortname",pc.shortname);
			}

			try {
				// Running the script defines its hook and interval functions. Script errors are
				// logged, and the engine keeps whatever had been defined before the error.
				engine.Execute(script);
			}
			catch(JavaScriptException jse) {
				MCPIF.LogError("Error executing DurableEffect JS: "+jse.Message+"\n"+jse.StackTrace);
			}
		}

		public virtual int GetIsPlayer() {
			// The script gets 1 or 0 instead of a boolean, as with the other yes/no host
			// functions.
			if(pc is PlayerCharacter) {
				return 1;
			}
			return 0;
		}

		public virtual void registerGlobal(string g) {
			// Only the first registration reads the current value; repeated names are ignored, and
			// later values are taken over by doSave.
			if(!globalvars.ContainsKey(g)) {
				Debug.Log("Durableeffect "+intname+" registerGlobal "+g);
				globalvars.Add(g,engine.GetGlobalValue(g));
			}
		}

		public virtual void showMessage(string text) {
			MCPIF.showMessage(text);
		}

		public virtual int getCharAttribute(string which, int baseval) {
			//trigger for getting non-modified attribute (baseval == 1)
			if(baseval == 1) {
				// A missing attribute gives 0 here, while the modified path leaves the lookup
				// entirely to pc.attr.
				if(pc.attribs.ContainsKey(which)) {
					return pc.attribs[which].val;
				}
				else {
					return 0;
				}
			}
			else {
				return pc.attr(which);
			}
		}

		/* parameters for script:
		 * + type = "skill" (default) / "attribute"
		 * + mod = number
		 * + which = e.g. "Menschenkenntnis"
		 * 
		 * returns object with members:
		 * - result (name of the roll result)
		 * - ok (boolean)
		 * - badfail (boolean)
		 * - name (character shortname, "FAILED" if the check is unknown)
		 * - resrem (remaining skill points, skill checks only)
		 */
		public Dings rollCheck(ObjectInstance param) {
			// A missing which gives null to the script, not a Dings result, so the script must
			// check for it.
			if(param["which"] == Undefined.Value ) {
				MCPIF.LogError("rollCheck: Missing Parameter which");
				return null;
			}
			string which = param["which"].ToString();
			string type = "skill";
			int mod = 0;
			if(param["type"] != Undefined.Value) {
				type = param["type"].ToString();
			}
			if(param["mod"] != Undefined.Value) {
				// mod is read through its string form; anything that is not a whole number, such
				// as "1.5", leaves mod at 0.
				Int32.TryParse(param["mod"].ToString(),out mod);
			}
			Dice.RollResult res;
			Dings ds = new Dings(engine);
			// Only player characters can make skill checks. Every other case, whether an NPC, type
			// "attribute" or any other type string, is handled as an attribute check.
			if(type == "skill" && pc is PlayerCharacter) {
				if(!SkillDefinition.skills.ContainsKey(which)) {
					MCPIF.LogDiceroll("rollCheck failed, unknown skill "+which, ConsoleLogType.general);
					ds["name"] = "FAILED";
					ds["ok"] = false;
					return ds;
				}
				Dice.SkillRoll sr = (pc as PlayerCharacter).checkSkill(which,mod);
				res = sr.res;
				ds["ok"] = sr.isSuccess;
				ds["badfail"] = sr.isBadFail;
				// Only skill checks set resrem; attribute checks keep the default 0 from Dings.
				ds["resrem"] = sr.restskill;
			}
			else {
				if(!pc.attribs.ContainsKey(which)) {
					MCPIF.LogDiceroll("rollCheck failed, unknown attribute "+which, ConsoleLogType.general);
					ds["name"] = "FAILED";
					ds["ok"] = false;
					return ds;
				}
				Dice.SingleRoll sr2 = pc.checkAttribute(which,mod);
				res = sr2.res;
				ds["ok"] = sr2.isSuccess;
				ds["badfail"] = sr2.isBadFail;
			}
			ds["result"] = res.ToString();
			ds["name"] = pc.shortname;
			return ds;
		}

		/* parameters for script:
		 * + amount {must, e.g. "2W6"}
		 * + reason {else "DurableEffect "+intname}
		 * + type {known to Damagetype, else "sickness"} (e.g. "poison")
		 * + mandatory {else true}
		 */
		public virtual void dealDamage(ObjectInstance param) {
			// This starting Dice is replaced by whatever parse reads from amount.
			Dice d = new Dice(6,0,1);
			if(param["amount"] == Undefined.Value) {
				MCPIF.LogError("dealDamage: Amount-code (amount) must be given");
				return;
			}
			d.parse(param["amount"].ToString());
			string reason = "DurableEffect "+intname;
			if(param["reason"] != Undefined.Value) {
				reason = param["reason"].ToString();
			}
			Damagetype typ = Damagetype.sickness;
			if(param["type"] != Undefined.Value) {
				try {
					// A type name not known to Damagetype is ignored silently, and the damage
					// stays typed as sickness.
					typ = (Damagetype)Enum.Parse(typeof(Damagetype),param["type"].ToString());
				}
				catch(Exception){}
			}
			bool mandatory = true;
			if(param["mandatory"] != Undefined.Value) {
				try {
					// If the value cannot be converted, mandatory stays true.
					mandatory = Convert.ToBoolean(param["mandatory"]);
				}
				catch(Exception){}
			}
			pc.dealDamage(reason,d,typ,mandatory);
			MCPIF.needCharacterUpdate();
		}

		public virtual void dealPermanentDamage(string attribute, int amount) {
			if(pc.attribs.ContainsKey(attribute)) {
				// LE and AE cannot fall below 15 this way: with LE 18 and amount 5 the amount is
				// cut to 3, so LE ends at 15; with LE 12 the amount becomes 0.
				if(attribute == "LE" || attribute == "AE") {
					if(pc.attribs[attribute].val - amount < 15) {
						amount = Math.Max(0,pc.attribs[attribute].val - 15);
					}
				}
				// Zero or negative amounts change nothing, so this path can never raise an
				// attribute.
				if(amount > 0) {
					pc.attribs[attribute].val -= amount;
					// The current value stored under the "c"-prefixed name is lowered to the new
					// maximum, so it cannot stay above it.
					if(pc.attribs.ContainsKey("c"+attribute) && pc.attribs["c"+attribute].val > pc.attr(attribute)) {
						pc.attribs["c"+attribute].val = pc.attr(attribute);
					}
					MCPIF.LogDiceroll("Attribute "+attribute+"-"+amount+" permanent modification", ConsoleLogType.general);
				}
			}
			else {
				MCPIF.LogDiceroll("Unknown Character Attribute "+attribute, ConsoleLogType.general);
			}
		}			

		/* parameters for script:
		 * + amount {must, e.g. "2W6"}
		 * - healattempt {else none}
		 * - healae {else none}
		 */
		public virtual void healDamage(ObjectInstance param) {
			Dice d = new Dice(6,0,1);
			if(param["amount"] == Undefined.Value) {
				MCPIF.LogError("healDamage: Amount-code (amount) must be given");
				return;
			}
			d.parse(param["amount"].ToString());
			// The three modes are exclusive and checked in order: healae, then healattempt, then
			// plain healing.
			if(param["healae"] != Undefined.Value) {
				if(pc.canDoMagic) {
					int cae = pc.attr("cAE");
					int ae = pc.attr("AE");
					int diff = ae - cae;
					// AE gain is capped at what is missing: with AE 30, cAE 25 and a roll of 8,
					// the gain is 5. At full AE the gain is 0 and nothing is logged.
					int gain = Math.Min(diff,d.roll());
					if(gain > 0) {
						pc.attribs["cAE"].val += gain;
						MCPIF.LogDiceroll(pc.shortname+" regenerates "+gain+" AE", ConsoleLogType.general);
					}
				}
				else {
					MCPIF.LogError("healDamage: "+pc.shortname+" is not a magical character, so no healae possible");
				}
			}
			else if(param["healattempt"] != Undefined.Value) {
				// Only a value whose text is exactly "true" counts as a heal attempt.
				pc.healDamage(d.roll(),param["healattempt"].ToString() == "true");
			}
			else {
				pc.healDamage(d.roll());
			}
			MCPIF.needCharacterUpdate();
		}

		public virtual double getTime() {
			return MCPIF.currentTime;
		}

		/* parameters for script:
		 * + which
		 * - duration {else whatever the effect from repo says}
		 */
		public virtual void addEffect(ObjectInstance param) {
			if(param["which"] == Undefined.Value) {
				MCPIF.LogError("addEffect: 'which' must be given");
				return;
			}
			// -1 means no duration was given, and the repo template's duration is kept. A given
			// duration is used as raw game-time units, unlike setDuration, which takes hours.
			float duration = -1;
			if(param["duration"] != Undefined.Value) {
				Single.TryParse(param["duration"].ToString(),out duration);
			}
			string which = param["which"].ToString();
			if(repo.ContainsKey(which)) {
				// The uniqueness flag comes from the repo template. A null result means the
				// character added nothing, and then no update is requested.
				DurableEffect de = pc.addDurableEffect(which,repo[which].unique);
				if(de == null) {
					return;
				}
				if(duration != -1) {
					de.effectDuration = duration;
				}
				MCPIF.needCharacterUpdate();
			}
			else {
				MCPIF.LogError("addEffect: DurableEffect "+which+" unknown");
				return;
			}
		}

		/* parameters for script:
		 * + which (durableeffect intname or type)
		 */
		public virtual void removeEffect(ObjectInstance param) {
			if(param["which"] == Undefined.Value) {
				MCPIF.LogError("removeEffect: 'which' must be given");
				return;
			}
			string which = param["which"].ToString();
			// which is passed on unchanged, and the character decides whether it matches an
			// intname or a type.
			pc.removeDurableEffect(which);
			MCPIF.needCharacterUpdate();
		}
		
		/* parameters for script:
		 * + which (durableeffect intname or DurableEffectBase.Type)
		 */
		public virtual int hasEffect(ObjectInstance param) {
			if(param["which"] == Undefined.Value) {
				// -1 tells the script the parameter was missing, which is different from 0 for
				// "not present".
				return -1;
			}
			string which = param["which"].ToString();
			bool result = false;
			if(param["type"] != Undefined.Value) {
				try {
					// When a type key is given, which is read as a type name; if it is not one,
					// the lookup falls back to an intname match.
					DurableEffectBase.Type type = (DurableEffectBase.Type)Enum.Parse(typeof(DurableEffectBase.Type),which);
					result = pc.hasDurableEffectOfType(type);
				}
				catch(Exception){
					result = pc.hasDurableEffect(which);
				}
			}
			else {
				result = pc.hasDurableEffect(which);
			}
			if(!result) {
				return 0;
			}
			else {
				return 1;
			}
		}

		public virtual int round(double i) {
			// Rounds through float precision using Unity's RoundToInt.
			return Mathf.RoundToInt((float)i);
		}

		public virtual int rollDice(string dicecode) {
			return Dice.roll(dicecode);
		}

		public virtual int getEffect(string which) {
			// Reads only this effect's own mods, unlike getCharEffect, which asks the character.
			if(effects.ContainsKey(which)) {
				return effects[which];
			}
			return 0;
		}

		public virtual int getCharEffect(string which) {
			return pc.getEffect(which);
		}
		public virtual void setEffect(string which, int what) {
			if(effects.ContainsKey(which)) {
				// The value is written to the live mods and also to customeff, because a loaded
				// game clones the template again and only doLoad brings back overrides kept in
				// customeff.
				effects[which] = what;
			}
			else {
				effects.Add(which,what);
			}
			//save it in savegame
			if(customeff.ContainsKey(which)) {
				customeff[which] = what;
			}
			else {
				customeff.Add(which,what);
			}
		}

		/// <summary>
		/// intervalname must name a global function of the script. Activating the same name twice
		/// makes two entries, and both will be called.
		/// </summary>
		public virtual void activateInterval(string intervalname, double everyXhours) {
			Debug.Log("Durableeffect "+intname+" activateInterval "+intervalname+" every "+everyXhours);
			// The script passes hours; intervals are stored in game-time units. Example: 0.5
			// becomes half of PRIVIVANTime.oneHour.
			intervals.Add(new IntervalEntry(intervalname,PRIVIVANTime.oneHour * (float)everyXhours));
		}

		public virtual void deactivateInterval(string intervalname) {
			// Every entry with that name is only flagged; executeIntervals removes it on its next
			// pass.
			for(int i=0;i<intervals.Count;i++) {
				if(intervals[i].name == intervalname) {
					intervals[i].needremoval = true;
				}
			}
		}

		public virtual string getFollowup() {
			return followup;
		}

		public virtual void setFollowup(string val) {
			followup = val;
		}

		public virtual void setDuration(int dur) {
			// Whole hours are turned into game-time units: 3 becomes three times
			// PRIVIVANTime.oneHour.
			effectDuration = dur * PRIVIVANTime.oneHour;
		}

		
		public virtual string getLangString(string which, ObjectInstance param) {
			List<object> pl = new List<object>();
			int i = 0;
			// Reads param as an array from index 0 until the first undefined slot: ["a", 5] gives
			// {"a", "5"}, and any entries after a gap are lost.
			while(param[i] != Undefined.Value) {
				pl.Add(param[i++].ToString());
			}
			return LanveLio.instance.Get(which,pl.ToArray());
		}

		public virtual int GetCharSkill(string which) {
			PlayerCharacter npc = pc as PlayerCharacter;
			if(npc == null) {
				MCPIF.LogError("GetCharSkill Not a PC: "+which+" in Character "+pc);
				// -99 is the error value the script gets for any failed lookup or change in these
				// character bridges.
				return -99;
			}
			// Regular skills are searched before weapon skills, so a name found in both gives the
			// regular skill value.
			if(npc.skills.ContainsKey(which)) {
				return npc.skillval(which);
			}
			else if(npc.weaponskills.ContainsKey(which)) {
				return npc.weaponskills[which].val;
			}
			else {
				MCPIF.LogError("Unknown (Weapon)Skill "+which+" in Character "+npc);
				return -99;
			}
		}

		public virtual int GetCharSpell(string which) {
			PlayerCharacter npc = pc as PlayerCharacter;
			if(npc == null) {
				MCPIF.LogError("GetCharSpell Not a PC: "+which+" in Character "+pc);
				return -99;
			}
			if(npc.magicskills.ContainsKey(which)) {
				return npc.magicskills[which].val;
			}
			else {
				MCPIF.LogError("Unknown Spell "+which+" in Character "+npc);
				return -99;
			}
		}

		public virtual int ModifyCharSkill(string which, int delta) {
			PlayerCharacter npc = pc as PlayerCharacter;
			if(npc == null) {
				MCPIF.LogError("ModifyCharSkill Not a PlayerChar: "+which+" in Character "+pc);
				return -99;
			}
			if(npc.skills.ContainsKey(which)) {
				npc.skills[which].val += delta;
				// sanitycheck runs before the value is read back, so the script gets the value as
				// it stands after any adjustment by sanitycheck.
				npc.sanitycheck();
				return npc.skills[which].val;
			}
			else if(npc.weaponskills.ContainsKey(which)) {
				npc.weaponskills[which].val += delta;
				npc.sanitycheck();
				return npc.weaponskills[which].val;
			}
			else {
				MCPIF.LogError("Unknown Skill "+which+" in Character "+npc);
				return -99;
			}
		}

		public virtual int ModifyCharSpell(string which, int delta) {
			PlayerCharacter npc = pc as PlayerCharacter;
			if(npc == null) {
				MCPIF.LogError("ModifyCharSpell Not a PC: "+which+" in Character "+pc);
				return -99;
			}
			if(npc.magicskills.ContainsKey(which)) {
				npc.magicskills[which].val += delta;
				npc.sanitycheck();
				return npc.magicskills[which].val;
			}
			else {
				MCPIF.LogError("Unknown Spell "+which+" in Character "+npc);
				return -99;
			}
		}

		public virtual int ModifyCharAttribute(string which, int delta) {
			PlayerCharacter npc = pc as PlayerCharacter;
			if(npc == null) {
				MCPIF.LogError("ModifyCharAttribute Not a PC: "+which+" in Character "+pc);
				return -99;
			}
			if(npc.attribs.ContainsKey(which)) {
				npc.attribs[which].val += delta;
				npc.sanitycheck();
				return npc.attribs[which].val;
			}
			else {
				MCPIF.LogError("Unknown Attribute "+which+" in Character "+npc);
				return -99;
			}
		}

		public virtual int CanCharacterAct() {
			if(!pc.canAct) {
				return 0;
			}
			return 1;
		}

		public virtual string GetCharClass() {
			return (pc as PlayerCharacter).klasse.cclass;
		}

		public virtual int GetCharSchool() {
			return (pc as PlayerCharacter).klasse.school;
		}

		public virtual int GetIsCompanion() {
			if(!(pc as PlayerCharacter).isCompanion) {
				return 0;
			}
			return 1;
		}	

		public virtual string GetCharUniqueId() {
			return (pc as PlayerCharacter).uniqueid;
		}	

		/// <summary>
		/// Result object for rollCheck, filled with default values so the script finds every key
		/// even on paths that do not set it, such as id, which rollCheck never changes.
		/// </summary>
		public class Dings : ObjectInstance {
			public Dings(ScriptEngine engine) : base(engine) {
				this["result"] = "success";
				this["ok"] = true;
				this["badfail"] = false;
				this["name"] = "xy";
				this["id"] = -3;
				this["resrem"] = 0;
			}
		}
	}
}
