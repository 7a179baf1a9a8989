/*
 * Runs a hostel, either in a town building or at a map location without building data, offering
 * meals, room rental, talking and, for combined tavern buildings, a tavern. A rented room is kept
 * as a BuildingState under the town name and a hostel id, with the room choice in val1 and the end
 * time, and initController restores it so the room entry reappears on later visits. Meal and room
 * prices come from the hostel settings by place quality, scaled by party size and by a mood
 * multiplier that the dialog's bonusbuy result sets. setMenu must build the base menu before
 * updateRented, which copies it and appends the room entry when a room is rented.
 */
using System.Collections.Generic;
using UnityEngine;
using PRIVIVAN;
using PRIVIVAN.Model;

public class HostelController: InsideSceneController
{
    private DSATime rentedUntil;
    /// <summary>
    /// -1 means no room is rented; otherwise it is the chosen room id, used as an index into
    /// hs.rooms.
    /// </summary>
    private int rentedQuality = -1;
    private int placeQuality;
    
    private GlobalSettings.HostelSettings hs;

    /// <summary>
    /// Stays at the dialog's hs.moodmult once set, so it also scales later meals and rentals during
    /// this controller's life.
    /// </summary>
    private float moodmultiplier = 1.0f;

    private GameObject houseobj;

    /// <summary>
    /// Menu without the room entry; updateRented copies it, so it must be built by setMenu first.
    /// </summary>
    private List<RadialMenu.Entry> baserm;

    public HostelController(): base()
    {

    }

    public override GameObject house
    {
        set
        {
            houseobj = value;

            if (houseobj != null)
            {
                bd = houseobj.GetComponent<BuildingData>();
            }
            else
            {
                bd = null;
            }

            // Only town hostels need BuildingData; on the map bd may stay null and other code
            // falls back for that case.
            if ((bd == null) && (MCP.mInst.currentLocation is TownView))
            {
                throw new UnityEngine.MissingComponentException("HostelController needs Component BuildingData attached");
            }
        }
    }

    public override string getLocationCap()
    {
        LanveLio loc = LanveLio.instance;

        if (MCP.mInst.currentLocation is TownView)
        {
            string hostel = myname;
            string inside = loc.Get("text_insidelocation");
            string parent = loc.Get(MCP.mInst.currentLocation.displayname);
            return string.Format(inside, hostel, parent);
        }
        return loc.Get(MCP.mInst.map.getHostelname());
    }

    public override bool handles(string which)
    {
        if (which == "hostel")
        {
            return true;
        }
        
        return false;
    }

    public override void setMenu()
    {
        baserm = new List<RadialMenu.Entry>();
        baserm.AddRange(new RadialMenu.Entry[]
        {
            new RadialMenu.Entry("exithouse", "leave", "text_leavehostel", false),
            new RadialMenu.Entry("talk", "talk", "text_talkhostel", false),
            new RadialMenu.Entry("eat1", "eat", "text_eat", false),
            new RadialMenu.Entry("room", "rent", "text_rentroom", false)
        });
  
        // The tavern entry appears only for combined tavern and hostel buildings, matching the
        // check in EnterTavern.
        if (bd != null && bd.triggertyp == TriggerType.taverneundherberge)
        {
            baserm.Add(new RadialMenu.Entry("tavern", "tavern", "text_bldtype_tavern", false));
        }

        rmControl = baserm.ToArray();
    }

    public override void initController()
    {
        base.initController();
        hs = GlobalSettings.hostel;
        defaultname = LanveLio.Loca("text_bldtype_hostel");
        rentedQuality = -1;
        rentedUntil = new DSATime(); 
        string ctown = MCP.mInst.currentLocation.intname;
        string hid;
        // The hostel id must be built the same way as in RentRoom, or a stored rental would not be
        // found again.
        if (ctown != "map")
            hid = "hostel_" + bd.ut1;
        else
        {
            hid = MCP.mInst.map.getHostelname();
            Debug.Log("Hostel Initcontroller: Hostel name is "+hid + ", ctown is "+ctown);
        }
              
        if (MCP.cp.hasBuildingState(ctown, hid))
        {
            BuildingState bs = MCP.cp.getBuildingState(ctown, hid);
            rentedQuality = bs.val1;
            rentedUntil = bs.time;
            Debug.Log("Rented Quality "+rentedQuality+" hostelid "+hid);
        }
        else
        {
            Debug.Log("No Room rented hostelid "+hid);
        }    
        int curqual = 0;

        if (bd != null)
        {
            // A non-numeric ut1 leaves curqual at 0.
            int.TryParse(bd.ut1, out curqual);
        }
        else
        {
            curqual = 1;
        }
        // Maps the value into 1..qualityCount, e.g. ut1 4 with three qualities gives 4 % 3 + 1 =
        // 2.
        placeQuality = curqual % GlobalSettings.hostel.qualityCount + 1;
        Debug.Log("Rented Quality 2 " + rentedQuality + " hostelid " + hid);
        updateRented();  
    }

    public override void handleMenuClick(string clickid)
    {
        switch (clickid)
        {
            case "room":
                EnterRooms();
                break;
            case "eat":
                EatSomething();
                break;
            case "rent":
                RentRoom();
                break;
            case "tavern":
                EnterTavern();
                break;
            case "leave":
                // Leaves only when ins has been set.
                if(ins != null)
                    Leave();
                break;
            case "talk":
                StartDialog();
                break;
            default:
                base.handleMenuClick(clickid);
                break;
        }
    }

    void StartDialog()
    {
        RandomDialog rd = new RandomDialog("herberge", MCP.cp, (act) =>
            {
                // bonusbuy sets the multiplier before RentRoom runs, so the room prices offered
                // already include it.
                if(act=="bonusbuy")
                {
                    moodmultiplier = hs.moodmult;
                }
                if (act == "buy" || act=="bonusbuy")
                {
                    RentRoom();
                }
            });
        string name = string.Empty;
        int no = 0;
        if (bd != null)
        {
            int.TryParse(bd.ut1, out no);
        }
        else
        {   // assuming the hostel is not in a town, so we created a marker
            string hstname = MCP.mInst.map.getHostelname();
            // Without building data, the character code of the hostel name's last character serves
            // as the number passed to the name generator.
            no = hstname.Substring(hstname.Length -1,1).ToCharArray()[0];
        }
        name = RandomName.generateName(true, no);
        if (MCP.mInst.currentLocation is TownView)
        {
            rd.start(name, MCP.mInst.currentLocation as TownView);
        }
        else
        {
            rd.start(name, "tipsgemischt");
        }
    }

    void updateRented()
    {
        List<RadialMenu.Entry> rm = new List<RadialMenu.Entry>();
        rm.AddRange(baserm);
        // The added entry has click id room, which handleMenuClick sends to EnterRooms, so that
        // path exists only while a room is rented.
        if (rentedQuality != -1)
        {
            rm.Add(new RadialMenu.Entry("exitroom", "room", "text_gotoroom", false));
        }
        rmControl = rm.ToArray();
    }

    void EatSomething()
    {
        // Meal cost for the place quality times party size times the mood multiplier, e.g. 3 * 4
        // characters * 1.0 = 12.
        int cost = Mathf.RoundToInt(hs.getMealCost(placeQuality) * MCP.cp.ap.character.Count * moodmultiplier);
        LanveLio loc = LanveLio.instance;
        Confirmbox.askNormal(loc.Get("text_eatconfirm",
                "[FFFF00]" + loc.GetPrice(cost, false, " ") + "[-]"),
            (ok) =>
            {
                if (ok)
                {
                    try
                    {
                        // A failed charge throws RPGException; the warning is shown and the meal
                        // is not served.
                        MCP.cp.ap.changeWealth(-cost);
                    }
                    catch (RPGException re)
                    {
                        Messagebox.showWarn(re.Message);
                        return;
                    }
                    // Refills the party's water-type items before hunger and thirst are cleared.
                    MCP.cp.ap.fillUsesType("water");
                    Messagebox.show("text_mealquality_" + placeQuality);
                    foreach (PlayerCharacter pc in MCP.cp.ap.character)
                    {
                        // Subtracting each configured maximum lowers thirst and hunger by their
                        // full range.
                        pc.modifyThirst(-GlobalSettings.charset.maxThirst);
                        pc.modifyHunger(-GlobalSettings.charset.maxHunger);
                    }
                }
                else
                {
                    Debug.Log("returned false");
                }
            });
    }

    void RentRoom()
    {
        // Renting needs the whole party together, so a split party is refused.
        if (MCP.cp.partypart.Count > 1)
        {
            Messagebox.showWarn("text_onlyasawhole");
            return;
        }
        MultiChoiceBox.show("text_rentroom", "text_whatroom", hs.roomChoices(), hs.roomCosts(placeQuality, moodmultiplier),
            (id) =>
                {
                    int cost = hs.getRoomCost(id, placeQuality, moodmultiplier);
                    try
                    {
                        // The offered cost is per person, e.g. 5 for three characters charges 15.
                        MCP.cp.ap.changeWealth(-cost * MCP.cp.ap.character.Count);
                    }
                    catch (RPGException re)
                    {
                        Messagebox.showWarn(re.Message);
                        return;
                    }
                    Messagebox.show("text_roomsrented");
                    rentedQuality = id;
                    // The end time adds one day and eleven hours to dateFractionLong times oneDay.
                    rentedUntil = new DSATime((MCP.cTime.dateFractionLong * DSATime.oneDay) + DSATime.oneDay + DSATime.oneHourLong*11);
                    string hid;
                    string ctown = MCP.mInst.currentLocation.intname;
                    if (ctown == "map")
                    {
                        hid = MCP.mInst.map.getHostelname();
                    }
                    else
                    {
                        hid = "hostel_" + bd.ut1;
                    }
                    // The state is stored under the same town and hostel id that initController
                    // reads, and it expires at the same time as the rental.
                    BuildingState bs = MCP.cp.getBuildingState(ctown, hid);
                    bs.val1 = id;
                    bs.time = rentedUntil;
                    bs.expires = rentedUntil;
                    Debug.Log("Rented Quality 3 "+ rentedQuality+" hostelid "+hid);
                    updateRented(); 
                });
    }

    void EnterRooms()
    {
        if(rentedQuality != -1)
        {
            ins.StopAnimation();
            todo = string.Empty;
            timetowait = 0;
            // rentedQuality indexes hs.rooms, so the ids from the room choice must be valid
            // indices there.
            string targetscene = hs.rooms[rentedQuality].campscene;
            // Pending wait actions are cleared before switching, and the hostel view is hidden
            // only once the new scene has been activated.
            MCP.ActivateInsideSceneNoco(targetscene, houseobj, () => { NGUITools.SetActive(ins.gameObject, false); } );
        }
    }

    void EnterTavern()
    {
        if (bd != null && bd.triggertyp == TriggerType.taverneundherberge)
        {
            ins.StopAnimation();
            todo = string.Empty;
            timetowait = 0;
            MCP.ActivateInsideSceneNoco("tavern", houseobj, ()=>{NGUITools.SetActive(ins.gameObject, false);});
        }
    }

   protected override void EnterFinalize()
    {
        base.EnterFinalize();
        // Häuser
        var trigger = QuestDefinition.getHouseTriggers("hostel", MCP.mInst.currentLocation.intname, bdut1, false);
        // Only the first matching house trigger runs; its quest is then moved to the step after
        // the one it fired on.
        if (trigger.Length > 0)
        {
            MCP.mInst.currentLocation.engine.Execute(trigger[0].script);
            MCP.cp.setQuestState(trigger[0].triggers, trigger[0].atstep + 1);
        }
        // The roofed camp UI is set after any trigger script has run.
        MCP.mInst.setActiveUI(MCP.UIType.roofedcamp);
    }
}
