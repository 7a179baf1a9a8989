using System;
using UnityEngine;
using System.Xml;
//dietype = 0 means that the modifier is a deterministic die. 



namespace PRIVIVAN
{
	/**
	 * Representation of a die with multiple faces, and optional modifier.
	 * example: Dice to determine strength of a magic equipment (1d2+2).
	 * See also static methods, implementing the most common rollings.
	 */
	public class Dice
	{
		/// <summary>
		/// Number of faces per die.
		/// </summary>
		public int dietype; 	//i.e. the type of die we are rolling (W6)
		public int modifier;	//i.e. the value added on top of the rolled dice (we roll 2W6+8)
		public int count;		//i.e. the amount of dice rolled (2 in the above example).
		/// <summary>
		/// Scales the whole total, modifier included. Only init and the string constructor set it,
		/// both to 1.
		/// </summary>
		public float multiplier; //used in advantage/disadvantage rolls
		
		/** Create a dice with base and optional modifier. Rolling will be performed dt, mod times.*/
		public Dice(int dt, int mod = 0, int count = 1)
		{
			init(dt, mod, count);
		}

		/** Create a copy of the provided dice.*/
		public Dice(Dice dc)
		{
			init(dc.dietype, dc.modifier, dc.count);
		}

		/** Iniitialize dice with base and optional modifier. Rolling will be performed dt, mod times.*/
		public void init(int dt, int mod = 0, int count = 1)
		{
			dietype = dt;
			modifier = mod;
			this.count = count;
			this.multiplier = 1.0f;
		}

		public Dice(XmlReader rd)
		{
			// A missing attribute reaches Convert.ToInt32 as null and becomes 0.
			init(Convert.ToInt32(rd.GetAttribute("dietype")), Convert.ToInt32(rd.GetAttribute("mod")), Convert.ToInt32(rd.GetAttribute("diecnt")));
		}

		public Dice(XmlNode rd)
		{
			bool succes = true;
			if(rd != null)
			{
				//parse element from attribute "amount"
				if(rd.Attributes["amount"] != null)
				{
					// Precedence is the 'amount' attribute, then the inner text, then the three
					// separate attributes.
					parse(rd.Attributes["amount"].Value);
				}else
				{	//or, if that does not exist, from inner parts.
					if(rd.InnerText != "")
					{
						parse(rd.InnerText);
					}else
					{//or, if that also does not exist, from attributes.
                        if (rd.Attributes["dietype"] != null || rd.Attributes["mod"] != null || rd.Attributes["diecnt"] != null)
                        {
                            init(XmlTools.tryGetAttributeInt(rd.Attributes["dietype"], 0, true), XmlTools.tryGetAttributeInt(rd.Attributes["mod"], 0, true), XmlTools.tryGetAttributeInt(rd.Attributes["diecnt"], 0, true));
                        }
                        else
                        {
                            succes = false;
                        }
					}
				}
			}

			// With none of them present, the die is all zeros and always rolls 0.
			if(!succes)
			{
				//initialize with default values:
				init(0,0,0);
			}
		}

		/**Create a dice with normal notation. Only tested with X1 style ""*/
		public Dice(string code)
		{
			parse(code);
			multiplier = 1.0f;
		}

		public void parse(string code)
		{
			// Only the first character of the localized abbreviation acts as a separator,
			// alongside 'W'.
			char wAbbrev = LanveLio.instance.Get("text_singledieabbrevation")[0];
			// Signs are split away here and restored below. For example, "2W6+8" gives
			// ["2","6","8"], which is count 2, dietype 6 and modifier 8.
			String[] split = code.Split(new Char[] { wAbbrev, 'W', '+', '-' }, System.StringSplitOptions.RemoveEmptyEntries);
			if(split.Length == 3)
			{
				try
				{
					init(Convert.ToInt32(split[1]), Convert.ToInt32(split[2]), Convert.ToInt32(split[0]));
				}catch (System.FormatException e)
				{
					Debug.LogWarning("Failed converting Dice.3 [" + split[1] + "," + split[2] + "," + split[0] + "]");
					init(0, 0, 0);
					throw e;
				}
			}
			//dieCount provided
			else if(split.Length == 2)
			{
				try
				{
					init(Convert.ToInt32(split[1]), 0, Convert.ToInt32(split[0]));
				} 
				catch (System.FormatException e)
				{
					Debug.LogWarning("Failed converting Dice.2 [" + split[1] + "," + split[0] + ", '" + code + "']");
					init(0, 0, 0);
					throw e;
				}
			}
			else if(split.Length == 1)
			{
				// A single entry is a constant, so "5" rolls 5 every time.
				try
				{
					dietype = 0;
					count = 0;
					multiplier = 1.0f;
					modifier = Convert.ToInt32(split[0]);
				} 
				catch (System.FormatException e)
				{
					Debug.LogWarning("Failed converting Dice.1 [" + split[0] + "]");
					init(0, 0, 0);
					throw e;
				}
			}
				
			// Any '-' anywhere in the text negates the modifier, so "1W20-3" yields modifier -3.
			if(code.Contains("-"))
				modifier*=-1;
		}

		/** Rolls the die. */
		public int roll()
		{
			int retval = 0;
			for (int i = 0; i < count; i++)
				retval += UnityEngine.Random.Range(1, dietype + 1);

			retval += modifier;
			// For example, 2W6+1 rolling 7 gives 8, and a multiplier of 1.5 turns that into 12.
			return Mathf.RoundToInt(retval * multiplier);
		}

		/** Rolls the die and, if log is set, writes the result to the dice log. */
		public int roll(bool log)
		{
			int retval = roll();
			if(log)
				MCPIF.LogDiceroll("Roll " + ToString() + " = " + retval);
			return retval;
		}

		public int rangeL
		{
			// The bounds assume every die shows 1 (lower) or its top face (upper). They are
			// clamped at 0 and ignore the multiplier, so 2W6-5 spans 0..7.
			get { return Mathf.Max(0, count + modifier); }
		}

		public int rangeU
		{
			get { return Mathf.Max(0, count * dietype + modifier); }
		}

		/** Roll a simple die. */
		public static int roll(int xdt, int mod = 0, int count = 1)
		{
			Dice die = new Dice(xdt, mod, count);
			return die.roll();
		}

		/** Create and roll a simple die. */
		public static int roll(XmlReader rd)
		{
			try
			{				
				// Any parse or attribute error is logged and counts as a roll of 0.
				return roll(Convert.ToInt32(rd.GetAttribute("dietype")), Convert.ToInt32(rd.GetAttribute("mod")), Convert.ToInt32(rd.GetAttribute("diecnt")));
			}catch (Exception e)
			{
				Debug.Log(e);
				return 0;
			}
		}
		public static int roll(string code)
		{
			Dice die = new Dice(code);
			return die.roll();
		}

		/**Result of a single skilltest. */
		public enum RollResult {criticalsuccess, autosuccess, success, failure, autofailure, criticalfailure}
		/// <summary>
		/// Three d20 results checked against three attributes. restskill is the skill left over
		/// after covering the misses.
		/// </summary>
		public struct SkillRoll
		{
			public int r1,r2,r3;
			public int restskill;
			public RollResult res;

			public bool isSuccess
			{
				get { return res == RollResult.success || res == RollResult.autosuccess || res == RollResult.criticalsuccess;}
			}

			public bool isBadFail
			{
				get { return res == RollResult.autofailure || res == RollResult.criticalfailure;}
			}
			
			/// <summary>
			/// Special cases come first: two or three ones win, and two or three twenties lose,
			/// before any attribute is compared. Ones are checked first, so two ones plus a twenty
			/// still succeed.
			/// </summary>
			public void updateSuccess(int a1, int a2, int a3, int skillvalue, int mod)
			{
				restskill = 0;
				//Check for critical/auto failure
				int numberOfOnes = 0, numberOfTwenties = 0;

				//count number of ones and twenties.
				if(r1 == 20) { numberOfTwenties++;}
				if(r2 == 20) { numberOfTwenties++;}
				if(r3 == 20) { numberOfTwenties++;}
				if(r1 == 1) { numberOfOnes++;}
				if(r2 == 1) { numberOfOnes++;}
				if(r3 == 1) { numberOfOnes++;}

				//check if rare two ones +skill >0, in that case stop already. Auto success!
				if(numberOfOnes == 2)
				{
					restskill = Mathf.Max(0, skillvalue);
					res = RollResult.autosuccess;
					return;
				}

				//check if rare in 3 ones +skill >0, in that case stop already. Critical Success, and actually check critical details elsewhere.
				if(numberOfOnes == 3)
				{
					restskill = Mathf.Max(0, skillvalue);
					res = RollResult.criticalsuccess;
					return;
				}

				//check for returning the "actually check critical details elsewhere" - value
				//note: ones is prioritized.
				if(numberOfTwenties == 2)
				{
					//rare that two twenties still end up in a success. But logically, it could happen here (i.e. skill bonus = 19). 
					restskill = 0;
					res = RollResult.autofailure;
					return;
				}

				//check if rare in 3 ones +skill >0, in that case stop already. Critical Success, and actually check critical details elsewhere.
				if(numberOfTwenties == 3)
				{
					restskill = 0;
					res = RollResult.criticalfailure;
					return;
				}

				//check if we have enough skill left to actually see if this was a succes!
				int[] rolls = new int[3]{r1,r2,r3};
				int[] targets = new int[3]{a1, a2, a3};
				int skill = skillvalue + mod;
				int total = 0;
				bool failed = false;
				
				// Each roll above its attribute uses up skill by the gap. A negative effective
				// skill (skill plus mod) can only be lifted back toward 0 by rolls under their
				// attribute. Once skill is at or below 0, any miss fails.
				for(int i = 0; i < 3;i++)
				{
					int thisroll = rolls[i];
					int thistarget = targets[i] - thisroll;
					if(thistarget >= 0) //everything went ok. We can still succeed!
					{
						if(skill < 0) //only count "ok" results of skill drops to 0. we need at least this to continue success
						{
							skill = Mathf.Min(0, skill + thistarget);
						}
						continue;
					}else
					{
						total += thistarget; //add up number of missing points. We need at least some restskill to recover.
						if(skill > 0)
						{
							skill += thistarget; //enough skill to overcome this result
							// Landing exactly on 0 still counts as covered; only going below 0
							// fails.
							if(skill < 0)
							{
								failed = true;
							}
						}else
						{
							failed = true; // no more skill to overcome this
						}
					}
				}

				//single check. If we failed multiple times, skill can be lowered into the missing skillpoints. This needs to be adjusted.
				if(skill < 0)
				{
					failed = true;
				}

				//check for 'magical' success.
				if(failed)
				{
					res = RollResult.failure;
					return;
				}
				// Capped at skillvalue, so a positive mod never raises the leftover above it. With
				// attributes 12,12,12, rolls 10,14,13, skill 5 and mod 0, the misses of 2 and 1
				// leave restskill 2.
				restskill = Mathf.Max(0, Mathf.Min(skillvalue, skillvalue + total+ mod));
				res = RollResult.success;

			}
		}

		public struct SingleRoll
		{
			public int roll;
			public int confirm;
			public RollResult res;

			public bool isSuccess
			{
				get { return res == RollResult.success || res == RollResult.autosuccess || res == RollResult.criticalsuccess;}
			}
			
			/// <summary>
			/// Unlike SkillRoll, an autofailure does not count as a bad failure here.
			/// </summary>
			public bool isBadFail
			{
				get { return res == RollResult.criticalfailure;}
			}
		}

		
		/** Roll the skilltest with props: N on d20, C. rest-skill R, C. mod. Simple version.*/
		public static SkillRoll rollSkill(int a1, int a2, int a3, int skillvalue, int mod)
		{
			Dice d20 = new Dice(20, 0, 1);
			SkillRoll results = new SkillRoll();
			results.r1 = d20.roll();
			results.r2 = d20.roll();
			results.r3 = d20.roll();

			results.updateSuccess(a1, a2, a3, skillvalue, mod);

			return results;
		}


		/** Roll the skilltest with props: N on d20, C. rest-skill R, C. mod. Simple version.*/
		public static SingleRoll rollBattle(int basetgt, int mod = 0)
		{
			Dice d20 = new Dice(20, 0, 1);
			SingleRoll results = new SingleRoll();
			// A 1 or a 20 triggers a confirmation roll. A 20 becomes a critical failure if the
			// confirmation misses the target or is 20, otherwise an autofailure; a 1 mirrors this
			// for success.
			results.roll = d20.roll();
			//if we rolled critical failure or 20.
			if(results.roll >= 20)
			{
				results.confirm = d20.roll();
				if(results.confirm > basetgt + mod || results.confirm == 20)
				{
					results.res = RollResult.criticalfailure;
				}else
				{
					results.res = RollResult.autofailure;
				}
			}else if(results.roll == 1)
			{
				results.confirm = d20.roll();
				if(results.confirm <= basetgt+mod || results.confirm == 1)
				{
					results.res = RollResult.criticalsuccess;
				}else
				{
					results.res = RollResult.autosuccess;
				}
			}else
			{
				if(results.roll <= basetgt + mod)
					results.res = RollResult.success;
				else
					results.res = RollResult.failure;
			}

			return results;
		}

		/** Roll the skilltest with props: N on d20, C. rest-skill R, C. mod. Simple version.*/
		public static SingleRoll rollAttribute(int basetgt, int mod = 0)
		{
			Dice d20 = new Dice(20, 0, 1);
			SingleRoll results = new SingleRoll();
			// A natural 20 never succeeds and a natural 1 never fails, whatever the target.
			results.roll = d20.roll();
			//if we rolled critical failure or 20.
			if(results.roll == 20)
			{
				//you cannot roll a successful critical.
				results.res = RollResult.autofailure;

				//roll a second dice
				results.confirm = d20.roll();
				if(results.confirm > basetgt + mod)
				{
					//false assumption: criticalfailure had 'statistically' worse chances of succeeding. The second dice is rolled to confirm it was not an autofailure.
					results.res = RollResult.criticalfailure;
				}

			}else if(results.roll == 1)
			{
				//you cannot roll a failing critical
				results.res = RollResult.autosuccess;

				//roll the second dice to check for critical success.
				results.confirm = d20.roll();
				if(results.confirm <= basetgt+mod)
				{
					//false assumption: criticalsuccess had 'statistically' worse chances of failing. The second dice is rolled to confirm it was not an autosuccess.
					results.res = RollResult.criticalsuccess;
				}

			}else
			{
				//everything else is simple comparison
				if(results.roll <= basetgt + mod)
					results.res = RollResult.success;
				else
					results.res = RollResult.failure;
			}

			return results;
		}

		public override string ToString()
		{
			string retval = string.Empty;
			
			// The dice part is left out when count or dietype is 0, so a constant prints as just
			// its modifier. A negative modifier carries its own '-'.
			if(count != 0 && dietype != 0)
			{
				retval += count.ToString() + LanveLio.instance.Get("text_singledieabbrevation") + dietype.ToString();
			}
			if(modifier != 0)
			{
				if(modifier > 0) retval += "+" + modifier;
				else retval += modifier;
			}
			return retval;
		}

		/// <summary>
		/// Runs all 20^3 = 8000 ordered outcomes of three d20 through updateSuccess. They are
		/// equally likely, so the fraction is exact up to float precision.
		/// </summary>
		public static float calculateSuccessProbability(int a1, int a2, int a3, int skillvalue, int mod)
		{
			int numerator = 0;
			int totalcount = 0;

			// One struct is reused, since updateSuccess overwrites res and restskill on each call.
			SkillRoll dieResults = new SkillRoll();
			for(int i = 1; i <= 20; i++)
			{
				for(int k = 1; k <= 20; k++)
				{
					for(int l = 1; l <= 20; l++)
					{
						totalcount++;
						dieResults.r1 = i;
						dieResults.r2 = k;
						dieResults.r3 = l;
						dieResults.updateSuccess(a1, a2, a3, skillvalue, mod);
						if(dieResults.isSuccess)
							numerator++;
					}
				}
			}

			return (1.0f * numerator) / (1.0f*totalcount);
		}
	}
}
