/*
 * Keeps the local player's and one opponent's equipment and back-writing per numeric slot. Data is
 * loaded from a server session state or from per-user PlayerPrefs, and the player's data is
 * written back to both. Each load rebuilds its slot dictionaries from scratch, attaches any
 * locally stored fallbacks to player slots, and then raises an event so that dependants can
 * refresh. Each slot value is held twice, as a comma string and as a parsed list, inside two
 * nested container types whose setters rebuild one form from the other. SendPlayerDataToServer
 * walks the player dictionaries, so a load must run before it.
 */
using GamePB;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace soccer
{
    /// <summary>
    /// Player state and opponent state live in separate dictionaries, so loading an opponent never
    /// touches the local player's slots or fallbacks.
    /// </summary>
    public class PlayerCustomizationDataHolder : Manager<PlayerCustomizationDataHolder>
    {
        /// <summary>
        /// The three PlayerPrefs keys are prefixed with the user id and an underscore at every use,
        /// so each account gets its own entries. For example, user id "42" reads
        /// "42_pp_pcdh_equipment".
        /// </summary>
        public static readonly string PLAYER_PREF_EQUIPMENT_KEY = "pp_pcdh_equipment";
        /// <summary>
        /// The fallbacks stored under this key are only ever written to and read from PlayerPrefs.
        /// ReadPlayerDataFromServer merges them back into the slots that the server returned.
        /// </summary>
        public static readonly string PLAYER_PREF_FALLBACK_KEY = "pp_pcdh_fallback";
        public static readonly string PLAYER_PREF_WRITING_KEY = "pp_pcdh_writing";

        /// <summary>
        /// These stay null until ReadPlayerDataFromServer or ReadPlayerDataFromPrefs runs.
        /// PlayerDataReady and every player getter and setter test for that null.
        /// </summary>
        Dictionary<int, CustomizationDataFormats> allDataBySlot = null;
        Dictionary<int, WritingDataFormats> allWritingBySlot = null;

        /// <summary>
        /// These stay null until ReadOpponentDataFromServer runs, and each call replaces both
        /// dictionaries with new ones.
        /// </summary>
        Dictionary<int, CustomizationDataFormats> allOpponentDataBySlot = null;
        Dictionary<int, WritingDataFormats> allOpponentWritingBySlot = null;

        /// <summary>
        /// ReadPlayerDataFromServer raises this event, and so does ReadPlayerDataFromPrefs. It is
        /// raised with a null EventArgs after the dictionaries are fully rebuilt.
        /// </summary>
        public event EventHandler OnNewPlayerDataReceivedFromServer;
        public event EventHandler OnNewOpponentDataReceivedFromServer;

        /// <summary>
        /// Reads all the customization data from the server. Sets up the newly obtained data and triggers an event after everything is done so other other managers that depend on this data can update.
        /// </summary>
        /// <param name="data"></param>
        public void ReadPlayerDataFromServer(session_state data)
        {
            // A new dictionary is created before the null check, so a session with no equipped
            // items still leaves the holder "ready" with zero slots.
            allDataBySlot = new Dictionary<int, CustomizationDataFormats>();
            if (data.equipped_items != null)
            {
                // On the very first login the incoming session objects are overwritten in place.
                // Slot 1 gets a fixed value, slot 2 gets a generated striker set, and every other
                // slot id gets a generated goalkeeper set. Only then are they read below as if the
                // server had sent them.
                if(data.is_first_login_ever)
                {
                    for (int i = 0; i < data.equipped_items.Count; i++)
                    {
                        if (data.equipped_items[i].slot_id == 1)
                        {
                            data.equipped_items[i].equipped_items = "5000";
                        }
                        else if(data.equipped_items[i].slot_id == 2)
                        {
                            data.equipped_items[i].equipped_items = CharacterCustomizationManager.Get().GenerateRandomEquipmentSetCSV(CharacterFilterFlag.Striker, 0);
                        }
                        else
                        {
                            data.equipped_items[i].equipped_items = CharacterCustomizationManager.Get().GenerateRandomEquipmentSetCSV(CharacterFilterFlag.Goalkeeper, 0);
                        }
                    }                   
                }

                for (int i = 0; i < data.equipped_items.Count; i++)
                {
                    // If a slot id appears more than once, the later entry replaces the earlier
                    // data through SetData. For example, two entries for slot 2 with "1,2" then
                    // "3" leave slot 2 holding "3".
                    if(!allDataBySlot.ContainsKey(data.equipped_items[i].slot_id))
                    {
                        allDataBySlot.Add(data.equipped_items[i].slot_id, new CustomizationDataFormats(data.equipped_items[i].slot_id, data.equipped_items[i].equipped_items));
                    }
                    else
                    {                       
                        allDataBySlot[data.equipped_items[i].slot_id].SetData(data.equipped_items[i].equipped_items);
                    }
                }               
            }

            // Fallbacks come only from PlayerPrefs even on the server path. Entries whose slot id
            // is absent from what the server returned are dropped silently.
            string pref = PlayerPrefs.GetString(PlayerData.Instance.userData.id + "_" + PLAYER_PREF_FALLBACK_KEY);
            if (!string.IsNullOrEmpty(pref))
            {
                List<DALTETEC.Core.Tuple<int, string>> fallbacks = DeserializeEquipmentData(pref);
                for (int i = 0; i < fallbacks.Count; i++)
                {
                    if (allDataBySlot.ContainsKey(fallbacks[i].First))
                    {
                        allDataBySlot[fallbacks[i].First].SetFallback(fallbacks[i].Second);
                    }
                }
            }

            allWritingBySlot = new Dictionary<int, WritingDataFormats>();
            if (data.back_writing != null)
            {
                for (int i = 0; i < data.back_writing.Count; i++)
                {
                    if (!allWritingBySlot.ContainsKey(data.back_writing[i].slot_id))
                    {
                        allWritingBySlot.Add(data.back_writing[i].slot_id, new WritingDataFormats(data.back_writing[i].slot_id, data.back_writing[i].equipped_items));
                    }
                    else
                    {
                        allWritingBySlot[data.back_writing[i].slot_id].SetData(data.back_writing[i].equipped_items);
                    }
                }
            }

            // The event fires before the first-login upload below, so listeners already see the
            // generated sets before they are saved or sent.
            if (OnNewPlayerDataReceivedFromServer != null)
            {
                OnNewPlayerDataReceivedFromServer(this, null);
            }

            if (data.is_first_login_ever)
            {
                // The generated first-login data is pushed back at once. This also writes it to
                // PlayerPrefs, so a later ReadPlayerDataFromPrefs finds it.
                SendPlayerDataToServer();
            }

        }

		/// <summary>
		/// Reads all the customization data from the Player Preferences. Sets up the newly obtained data and triggers an event after everything is done so other other managers that depend on this data can update.
		/// </summary>
		/// <param name="useDefaultsIfNoData"></param>
        public void ReadPlayerDataFromPrefs(bool useDefaultsIfNoData = true)
        {
            // The prefs path mirrors the server path, but it reads the serialized equipment string
            // instead of session objects.
            allDataBySlot = new Dictionary<int, CustomizationDataFormats>();

            string pref = PlayerPrefs.GetString(PlayerData.Instance.userData.id + "_" + PLAYER_PREF_EQUIPMENT_KEY);
            if(!string.IsNullOrEmpty(pref))
            {
                List<DALTETEC.Core.Tuple<int, string>> stateList = DeserializeEquipmentData(pref);
                for (int i = 0; i < stateList.Count; i++)
                {
                    if (!allDataBySlot.ContainsKey(stateList[i].First))
                    {
                        allDataBySlot.Add(stateList[i].First, new CustomizationDataFormats(stateList[i].First, stateList[i].Second));
                    }
                    else
                    {
                        allDataBySlot[stateList[i].First].SetData(stateList[i].Second);
                    }
                }
            }
            else
            {
                // With no stored equipment and useDefaultsIfNoData left at true, three hard-coded
                // slots are created. With false, the dictionary stays empty but non-null, so
                // PlayerDataReady still returns true.
                if (useDefaultsIfNoData)
                {
                    allDataBySlot.Add(1, new CustomizationDataFormats(1, "5000"));
                    allDataBySlot.Add(2, new CustomizationDataFormats(2, "1,105,600,800,902,1102"));//striker
                    allDataBySlot.Add(3, new CustomizationDataFormats(3, "3,100,502,807,903,1105,1400,2000"));//keeper
                }
            }

            // Fallbacks are applied after the slots exist, because SetFallback is only called for
            // slot ids already present in the dictionary.
            pref = PlayerPrefs.GetString(PlayerData.Instance.userData.id + "_" + PLAYER_PREF_FALLBACK_KEY);
            if (!string.IsNullOrEmpty(pref))
            {
                List<DALTETEC.Core.Tuple<int, string>> fallbacks = DeserializeEquipmentData(pref);
                for (int i = 0; i < fallbacks.Count; i++)
                {
                    if (allDataBySlot.ContainsKey(fallbacks[i].First))
                    {
                        allDataBySlot[fallbacks[i].First].SetFallback(fallbacks[i].Second);
                    }
                }
            }

            allWritingBySlot = new Dictionary<int, WritingDataFormats>();
            // Back-writing is read from its own key. An empty or missing entry leaves an empty,
            // non-null writing dictionary.
            string writingPref = PlayerPrefs.GetString(PlayerData.Instance.userData.id + "_" + PLAYER_PREF_WRITING_KEY);
            if (!string.IsNullOrEmpty(writingPref))
            {
                List<DALTETEC.Core.Tuple<int, string>> writingList = DeserializeEquipmentData(writingPref);
                for (int i = 0; i < writingList.Count; i++)
				{
					if (!allWritingBySlot.ContainsKey(writingList[i].First))
					{
						allWritingBySlot.Add(writingList[i].First, new WritingDataFormats(writingList[i].First, writingList[i].Second));
					}
					else
					{
						allWritingBySlot[writingList[i].First].SetData(writingList[i].Second);
					}
				}
            }

            // The same server-named event is raised here, so subscribers cannot tell whether the
            // data came from prefs or from the server.
            if (OnNewPlayerDataReceivedFromServer != null)
            {
                OnNewPlayerDataReceivedFromServer(this, null);
            }
        }

        /// <summary>
        /// The opponent's equipment and back-writing arrive as two separate objects. The writing
        /// object may be omitted, which leaves the opponent writing dictionary empty.
        /// </summary>
        public void ReadOpponentDataFromServer(player_customization opponentData, player_customization writingData = null)
        {
            allOpponentDataBySlot = new Dictionary<int, CustomizationDataFormats>();
            if (opponentData.equipped_items != null)
            {
                for (int i = 0; i < opponentData.equipped_items.Count; i++)
                {
                    if (!allOpponentDataBySlot.ContainsKey(opponentData.equipped_items[i].slot_id))
                    {
                        allOpponentDataBySlot.Add(opponentData.equipped_items[i].slot_id, new CustomizationDataFormats(opponentData.equipped_items[i].slot_id, opponentData.equipped_items[i].equipped_items));
                    }
                    else
                    {
                        allOpponentDataBySlot[opponentData.equipped_items[i].slot_id].SetData(opponentData.equipped_items[i].equipped_items);
                    }
                }
            }

            allOpponentWritingBySlot = new Dictionary<int, WritingDataFormats>();
            if (writingData != null && writingData.equipped_items != null)
            {
                for (int i = 0; i < writingData.equipped_items.Count; i++)
                {
                    if (!allOpponentWritingBySlot.ContainsKey(writingData.equipped_items[i].slot_id))
                    {
                        // Opponent writing strings are trimmed before they are stored, while
                        // opponent equipment strings and the player's own writing strings are
                        // stored exactly as received.
                        allOpponentWritingBySlot.Add(writingData.equipped_items[i].slot_id, new WritingDataFormats(writingData.equipped_items[i].slot_id, writingData.equipped_items[i].equipped_items.Trim()));
                    }
                    else
                    {
                        allOpponentWritingBySlot[writingData.equipped_items[i].slot_id].SetData(writingData.equipped_items[i].equipped_items.Trim());
                    }
                }
            }

            // This event is separate from the player event, so a listener that only needs the
            // local player's data is not triggered by opponent loads.
            if (OnNewOpponentDataReceivedFromServer != null)
            {
                OnNewOpponentDataReceivedFromServer(this, null);
            }
        }

        /// <summary>
        /// Sends the customization data to the server.
        /// </summary>
        public void SendPlayerDataToServer()
        {
            // allDataBySlot and allWritingBySlot are enumerated directly, so calling this before
            // any load throws on the null dictionary.
            List<DALTETEC.Core.Tuple<int, string>> stateList = new List<DALTETEC.Core.Tuple<int, string>>();
            List<DALTETEC.Core.Tuple<int, string>> writingList = new List<DALTETEC.Core.Tuple<int, string>>();
            List<DALTETEC.Core.Tuple<int, string>> fallbackList = new List<DALTETEC.Core.Tuple<int, string>>();
            foreach (KeyValuePair<int, CustomizationDataFormats> pair in allDataBySlot)
            {
                stateList.Add(new DALTETEC.Core.Tuple<int, string>(pair.Key, pair.Value.csv));
                // Only slots with a non-empty fallback string are written, which keeps slots
                // without fallbacks out of the fallback entry.
                if(!string.IsNullOrEmpty(pair.Value.fallbackCsv))
                {
                    fallbackList.Add(new DALTETEC.Core.Tuple<int, string>(pair.Key, pair.Value.fallbackCsv));
                }
            }

            foreach (KeyValuePair<int, WritingDataFormats> pair in allWritingBySlot)
            {
                writingList.Add(new DALTETEC.Core.Tuple<int, string>(pair.Key, pair.Value.csv));
            }

            // All three entries are saved before anything is sent. An empty list serializes to an
            // empty string, which the readers treat the same as a missing entry.
            PlayerPrefs.SetString(PlayerData.Instance.userData.id+ "_" + PLAYER_PREF_EQUIPMENT_KEY, SerializeEquipmentData(stateList));
            PlayerPrefs.SetString(PlayerData.Instance.userData.id + "_" + PLAYER_PREF_FALLBACK_KEY, SerializeEquipmentData(fallbackList));
            PlayerPrefs.SetString(PlayerData.Instance.userData.id + "_" + PLAYER_PREF_WRITING_KEY, SerializeEquipmentData(writingList));
            PlayerPrefs.Save();

            // Only equipment and back-writing go to the server connection. Fallbacks stay in
            // PlayerPrefs.
            ServerConnection.Instance.SendAllEquipments(stateList);
            ServerConnection.Instance.SendAllBackWriting(writingList);
        }

        /// <summary>
        /// Builds one string of the form `id::"value";` per tuple. For example, (1,"10") and
        /// (2,"3,4") give `1::"10";2::"3,4";`. Commas inside a value are safe because the value is
        /// quoted.
        /// </summary>
        private string SerializeEquipmentData(List<DALTETEC.Core.Tuple<int, string>> data)
        {
            // A null or empty list yields an empty string, not an empty pair of quotes.
            // DeserializeEquipmentData maps it back to an empty list.
            if (data == null || data.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder stateString = new StringBuilder();
            for (int i = 0; i < data.Count; i++)
            {
                stateString.Append(data[i].First);
                stateString.Append("::\"");
                stateString.Append(data[i].Second);
                stateString.Append("\";");
            }

            return stateString.ToString();
        }

        /// <summary>
        /// Parses the format written by SerializeEquipmentData back into (slot id, value) tuples in
        /// the order they appear in the string.
        /// </summary>
        private List<DALTETEC.Core.Tuple<int, string>> DeserializeEquipmentData(string serializedData)
        {
            List<DALTETEC.Core.Tuple<int, string>> returnedList = new List<DALTETEC.Core.Tuple<int, string>>();
            if (string.IsNullOrEmpty(serializedData))
            {
                return returnedList;
            }

            // The lazy group stops at the first quote followed by a semicolon. A value containing
            // that two-character sequence would be cut short there, so stored values must not
            // include it.
            Regex regexp = new Regex(@"(\d+)::""(.*?)"";");
            int id = -1;
            MatchCollection matches = regexp.Matches(serializedData);
            foreach (Match match in matches)
            {
                // Matches whose id does not fit in an int fail TryParse and are skipped without
                // error. Text outside any match is ignored.
                if(match.Groups.Count == 3 && int.TryParse(match.Groups[1].Value, out id))
                {
                    returnedList.Add(new DALTETEC.Core.Tuple<int, string>(id, match.Groups[2].Value));
                }
            }

            return returnedList;
        }

        #region GETTER/SETTERS
        //################################### GETTER/SETTERS ####################################################
        /// <summary>
        /// Checks if the data is ready so other managers can confirm they can read it.
        /// </summary>
        public bool PlayerDataReady()
        {
            // This only shows that a player load has run. The dictionary may still hold no slots.
            return allDataBySlot != null;
        }

        /// <summary>
        /// Checks if the data is ready so other managers can confirm they can read it.
        /// </summary>
        public bool OpponentDataReady()
        {
            return allOpponentDataBySlot != null;
        }

        /// <summary>
        /// Returns all the customization data obtained from the server
        /// </summary>
        public Dictionary<int, CustomizationDataFormats> GetAllDataBySlot()
        {
            // The live dictionary is returned, so a caller that adds or removes entries changes
            // the holder's state. The method returns null before any load.
            return allDataBySlot;
        }

        /// <summary>
        /// Returns the CSV containing a specific slot's data.
        /// </summary>
        /// <param name="slotId"></param>
        public string GetDataCSV(int slotId)
        {
            if (allDataBySlot != null && allDataBySlot.ContainsKey(slotId))
            {
                // A null return means either that no load has run yet or that the slot is unknown.
                // Callers cannot tell these two cases apart.
                return allDataBySlot[slotId].csv;
            }
            return null;
        }

        /// <summary>
        /// Returns the List containing a specific slot's data.
        /// </summary>
        /// <param name="slotId"></param>
        public List<int> GetDataList(int slotId)
        {
            if (allDataBySlot != null && allDataBySlot.ContainsKey(slotId))
            {
                // The internal list is returned by reference. Editing it directly changes the slot
                // but leaves csv stale until a SetData call rebuilds it.
                return allDataBySlot[slotId].list;
            }
            return null;
        }

        public List<DALTETEC.Core.Tuple<int, int>> GetDataFallbacks(int slotId)
        {
            if (allDataBySlot != null && allDataBySlot.ContainsKey(slotId))
            {
                // This returns null both for an unknown slot and for a slot that has never had a
                // fallback set.
                return allDataBySlot[slotId].fallbackList;
            }
            return null;
        }

        /// <summary>
        /// Fills a "player_customization" object with the player's data on this manager.
        /// </summary>
        /// <param name="pc"></param>
        public bool FillInPlayerCustomization(ref player_customization pc)
        {
            // pc.equipped_items is cleared and refilled with one entry per player slot. It must be
            // non-null. When no load has run, pc is left as it was and the method returns false.
            if (allDataBySlot != null)
            {
                pc.equipped_items.Clear();
                foreach (KeyValuePair<int, CustomizationDataFormats> pair in allDataBySlot)
                {
                    customization_info info = new customization_info();
                    info.slot_id = pair.Key;
                    // Only the csv form is copied, so fallbacks are not part of the filled object.
                    info.equipped_items = pair.Value.csv;
                    pc.equipped_items.Add(info);
                }
                return true;
            }
            return false;
        }

        public bool FillInPlayerBackwriting(ref player_customization pc)
        {
            if (allWritingBySlot != null)
            {
                // This follows the same clear-and-refill pattern as FillInPlayerCustomization, but
                // uses the back-writing dictionary.
                pc.equipped_items.Clear();
                foreach (KeyValuePair<int, WritingDataFormats> pair in allWritingBySlot)
                {
                    customization_info info = new customization_info();
                    info.slot_id = pair.Key;
                    info.equipped_items = pair.Value.csv;
                    pc.equipped_items.Add(info);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the data in the specified slot in the form of a CSV string.
        /// </summary>
        /// <param name="slotId"></param>
        /// <param name="csv"></param>
        public void SetDataCSV(int slotId, string csv)
        {
            // Unknown slots are ignored, so a setter can never add a new slot. Slots only come
            // into being through the load methods.
            if (allDataBySlot != null && allDataBySlot.ContainsKey(slotId))
            {
                allDataBySlot[slotId].SetData(csv);
            }
        }

        /// <summary>
        /// Sets the data in the specified slot in the form of a List of ints.
        /// </summary>
        /// <param name="slotId"></param>
        /// <param name="list"></param>
        /// <param name="fallbacks"></param>
        public void SetDataList(int slotId, List<int> list, List<DALTETEC.Core.Tuple<int, int>> fallbacks)
        {
            if (allDataBySlot != null && allDataBySlot.ContainsKey(slotId))
            {
                // The given list is stored by reference and csv is rebuilt from it. Later edits to
                // the caller's list therefore change this slot without updating csv.
                allDataBySlot[slotId].SetData(list);
                // Passing null for fallbacks keeps the slot's existing fallback. It does not clear
                // it.
                if(fallbacks != null)
                {
                    allDataBySlot[slotId].SetFallback(fallbacks);
                }
            }
        }

        public Dictionary<int, WritingDataFormats> GetAllWritingBySlot()
        {
            // As with GetAllDataBySlot, this returns the live dictionary, or null before any
            // player load.
            return allWritingBySlot;
        }

        public List<string> GetWritingList(int slotId)
        {
            if (allWritingBySlot != null && allWritingBySlot.ContainsKey(slotId))
            {
                // The list is returned by reference, and editing it directly does not update csv.
                return allWritingBySlot[slotId].list;
            }
            return null;
        }

        public string GetWritingCsv(int slotId)
        {
            if (allWritingBySlot != null && allWritingBySlot.ContainsKey(slotId))
            {
                return allWritingBySlot[slotId].csv;
            }
            return null;
        }

        public void SetWritingList(int slotId, List<string> list)
        {
            // A list assigned here is stored by reference and csv is rebuilt from it. Unknown
            // slots are ignored.
            if (allWritingBySlot != null && allWritingBySlot.ContainsKey(slotId))
            {
                allWritingBySlot[slotId].SetData(list);
            }
        }

        public void SetWritingCSV(int slotId, string csv)
        {
            if (allWritingBySlot != null && allWritingBySlot.ContainsKey(slotId))
            {
                // The list form is rebuilt from csv by splitting on commas, so an empty string
                // yields a list holding one empty entry.
                allWritingBySlot[slotId].SetData(csv);
            }
        }


        /// <summary>
        /// Returns all the customization data obtained from the server
        /// </summary>
        public Dictionary<int, CustomizationDataFormats> GetAllOpponentDataBySlot()
        {
            // This returns the live opponent dictionary, or null until ReadOpponentDataFromServer
            // has run.
            return allOpponentDataBySlot;
        }

        /// <summary>
        /// Returns the CSV containing a specific slot's data.
        /// </summary>
        /// <param name="slotId"></param>
        public string GetOpponentDataCSV(int slotId)
        {
            if (allOpponentDataBySlot != null && allOpponentDataBySlot.ContainsKey(slotId))
            {
                return allOpponentDataBySlot[slotId].csv;
            }
            return null;
        }

        /// <summary>
        /// Returns the List containing a specific slot's data.
        /// </summary>
        /// <param name="slotId"></param>
        public List<int> GetOpponentDataList(int slotId)
        {
            if (allOpponentDataBySlot != null && allOpponentDataBySlot.ContainsKey(slotId))
            {
                // The list is returned by reference, so edits to it do not update the opponent
                // slot's csv.
                return allOpponentDataBySlot[slotId].list;
            }
            return null;
        }

        /// <summary>
        /// Sets the data in the specified slot in the form of a CSV string.
        /// </summary>
        /// <param name="slotId"></param>
        /// <param name="csv"></param>
        public void SetOpponentDataCSV(int slotId, string csv)
        {
            if (allOpponentDataBySlot != null && allOpponentDataBySlot.ContainsKey(slotId))
            {
                // This updates an existing opponent slot only. Unknown slots and calls made before
                // an opponent load do nothing.
                allOpponentDataBySlot[slotId].SetData(csv);
            }
        }

        /// <summary>
        /// Sets the data in the specified slot in the form of a List of ints.
        /// </summary>
        /// <param name="slotId"></param>
        /// <param name="list"></param>
        public void SetOpponentDataList(int slotId, List<int> list)
        {
            if (allOpponentDataBySlot != null && allOpponentDataBySlot.ContainsKey(slotId))
            {
                // Unlike SetDataList, no fallbacks are accepted, and opponent slots never receive
                // any.
                allOpponentDataBySlot[slotId].SetData(list);
            }
        }

        public Dictionary<int, WritingDataFormats> GetAllOpponentWritingBySlot()
        {
            return allOpponentWritingBySlot;
        }

        public List<string> GetOpponentWritingList(int slotId)
        {
            if (allOpponentWritingBySlot != null && allOpponentWritingBySlot.ContainsKey(slotId))
            {
                // This returns the trimmed entries parsed from the opponent's writing string, or
                // null when the slot is unknown or nothing has been loaded.
                return allOpponentWritingBySlot[slotId].list;
            }
            return null;
        }

        public string GetOpponentWritingCsv(int slotId)
        {
            if (allOpponentWritingBySlot != null && allOpponentWritingBySlot.ContainsKey(slotId))
            {
                return allOpponentWritingBySlot[slotId].csv;
            }
            return null;
        }

        public void SetOpponentWritingList(int slotId, List<string> list)
        {
            if (allOpponentWritingBySlot != null && allOpponentWritingBySlot.ContainsKey(slotId))
            {
                // This updates an existing opponent writing slot only. Unknown slots are ignored.
                allOpponentWritingBySlot[slotId].SetData(list);
            }
        }

        public void SetOpponentWritingCSV(int slotId, string csv)
        {
            if (allOpponentWritingBySlot != null && allOpponentWritingBySlot.ContainsKey(slotId))
            {
                // A CSV given here is stored without trimming, unlike the strings stored by
                // ReadOpponentDataFromServer.
                allOpponentWritingBySlot[slotId].SetData(csv);
            }
        }
        #endregion

        /// <summary>
        /// Container class to store CSVs and Lists with customization data. It also has the methods to make sure for both data types are always up to date.
        /// </summary>
        public class CustomizationDataFormats
        {
            /// <summary>
            /// This holds the slot id given to the constructor, or -1 when that id was zero or
            /// negative. The dictionary key stays the raw id, so an entry keyed 0 holds slotId -1.
            /// </summary>
            public int slotId;
            /// <summary>
            /// csv and list are two views of the same values, and every SetData overload rebuilds
            /// one from the other. Writing either field directly breaks that pairing.
            /// </summary>
            public string csv;
            public List<int> list;

            /// <summary>
            /// fallbackList and fallbackCsv are a second pair of views, kept in step only by the
            /// SetFallback overloads and untouched by SetData.
            /// </summary>
            public List<DALTETEC.Core.Tuple<int, int>> fallbackList;
            public string fallbackCsv;

            public CustomizationDataFormats()
            {
                slotId = -1;
                csv = null;
                list = null;
                fallbackList = null;
                fallbackCsv = null;
            }

            public CustomizationDataFormats(int id)
            {
                // Only a positive id produces a usable empty slot. Otherwise every field is null,
                // and SetData(int, int) would then throw on the null list.
                if (id > 0)
                {
                    slotId = id;
                    csv = string.Empty;
                    list = new List<int>();
                    fallbackList = null;
                    fallbackCsv = null;
                }
                else
                {
                    slotId = -1;
                    csv = null;
                    list = null;
                    fallbackList = null;
                    fallbackCsv = null;
                }
            }

            public CustomizationDataFormats(int id, string csv)
            {
                if (id > 0)
                {
                    slotId = id;
                    this.csv = csv;
                    // csv may be null here, which leaves list null too. Non-numeric parts are
                    // dropped by ConvertCsv.
                    list = ConvertCsv(csv);
                    fallbackList = null;
                    fallbackCsv = null;
                }
                else
                {
                    slotId = -1;
                    this.csv = null;
                    list = null;
                    fallbackList = null;
                    fallbackCsv = null;
                }
            }

            public CustomizationDataFormats(int id, List<int> list)
            {
                if (id > 0)
                {
                    slotId = id;
                    // The given list is kept by reference, not copied.
                    csv = ConvertList(list);
                    this.list = list;
                    fallbackList = null;
                    fallbackCsv = null;
                }
                else
                {
                    slotId = -1;
                    csv = null;
                    list = null;
                    fallbackList = null;
                    fallbackCsv = null;
                }
            }

            public void SetData(string csv)
            {
                this.csv = csv;
                list = ConvertCsv(csv);
            }

            public void SetData(List<int> list)
            {
                csv = ConvertList(list);
                this.list = list;
            }

            /// <summary>
            /// This replaces one position, or appends when pos is at or beyond the end, and then
            /// rebuilds csv. For example, list [4,5] with SetData(5, 9) becomes [4,5,9]. A negative
            /// pos changes nothing in the list.
            /// </summary>
            public void SetData(int pos, int data)
            {
                // list must be non-null, which the default constructor and non-positive ids do not
                // provide.
                if (pos >= 0 && pos < list.Count)
                {
                    list.RemoveAt(pos);
                    list.Insert(pos, data);
                }
                else if (pos >= list.Count)
                {
                    list.Add(data);
                }

                csv = ConvertList(list);
            }

            public void SetFallback(string fallbackCSV)
            {
                fallbackCsv = fallbackCSV;
                // Parsing drops malformed pairs, so fallbackCsv may keep text that fallbackList
                // does not reflect.
                fallbackList = ConvertTupleCsv(fallbackCSV);
            }

            public void SetFallback(List<DALTETEC.Core.Tuple<int, int>> fallbackList)
            {
                fallbackCsv = ConvertTupleList(fallbackList);
                this.fallbackList = fallbackList;
            }

            /// <summary>
            /// This splits on commas, trims each part and keeps only parts that parse as ints. For
            /// example, " 3, x ,7" gives [3,7], and an empty string gives an empty list.
            /// </summary>
            public List<int> ConvertCsv(string csv)
            {
                if (csv == null)
                {
                    return null;
                }

                string[] splits = csv.Split(',');
                List<int> returnedList = new List<int>();
                int val;
                for (int i = 0; i < splits.Length; i++)
                {
                    if (int.TryParse(splits[i].Trim(), out val))
                    {
                        returnedList.Add(val);
                    }
                }
                return returnedList;
            }

            /// <summary>
            /// Numbers are joined with commas and no spaces. For example, [3,7] gives "3,7", and an
            /// empty list gives an empty string.
            /// </summary>
            public string ConvertList(List<int> list)
            {
                if (list == null)
                {
                    return null;
                }

                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                    {
                        stringBuilder.Append(",");
                    }

                    stringBuilder.Append(list[i].ToString());
                }

                return stringBuilder.ToString();
            }

            /// <summary>
            /// Pairs are separated by commas and each pair is written as first&gt;second. For
            /// example, "4&gt;9,7&gt;2" gives (4,9) and (7,2). In "4&gt;9&gt;1", anything after the
            /// second number is ignored, and a pair missing its number is dropped.
            /// </summary>
            public List<DALTETEC.Core.Tuple<int, int>> ConvertTupleCsv(string csv)
            {
                if (csv == null)
                {
                    return null;
                }

                string[] splits = csv.Split(',');
                List<DALTETEC.Core.Tuple<int, int>> returnedList = new List<DALTETEC.Core.Tuple<int, int>>();
                int first;
                int second;
                for (int i = 0; i < splits.Length; i++)
                {
                    string[] splits2 = splits[i].Split('>');
                    if(splits2.Length >= 2 && int.TryParse(splits2[0].Trim(), out first) && int.TryParse(splits2[1].Trim(), out second))
                    {
                        returnedList.Add(new DALTETEC.Core.Tuple<int, int>(first, second));
                    }
                }
                return returnedList;
            }

            /// <summary>
            /// This is the inverse of ConvertTupleCsv. For example, (4,9) and (7,2) give
            /// "4&gt;9,7&gt;2".
            /// </summary>
            public string ConvertTupleList(List<DALTETEC.Core.Tuple<int, int>> list)
            {
                if (list == null)
                {
                    return null;
                }

                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                    {
                        stringBuilder.Append(",");
                    }

                    stringBuilder.Append(list[i].First + ">" + list[i].Second);
                }

                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// This is the same two-view container as CustomizationDataFormats, but its entries are
        /// strings, so nothing is dropped during parsing and it has no fallback pair.
        /// </summary>
        public class WritingDataFormats
        {
            public int slotId;
            public string csv;
            public List<string> list;

            public WritingDataFormats()
            {
                slotId = -1;
                csv = null;
                list = null;
            }

            public WritingDataFormats(int id)
            {
                // A non-positive id leaves every field null, so SetData(int, string) would then
                // throw on the null list.
                if (id > 0)
                {
                    slotId = id;
                    csv = string.Empty;
                    list = new List<string>();
                }
                else
                {
                    slotId = -1;
                    csv = null;
                    list = null;
                }
            }

            public WritingDataFormats(int id, string csv)
            {
                if (id > 0)
                {
                    slotId = id;
                    this.csv = csv;
                    list = ConvertCsv(csv);
                }
                else
                {
                    slotId = -1;
                    this.csv = null;
                    list = null;
                }
            }

            public WritingDataFormats(int id, List<string> list)
            {
                if (id > 0)
                {
                    slotId = id;
                    csv = ConvertList(list);
                    this.list = list;
                }
                else
                {
                    slotId = -1;
                    csv = null;
                    list = null;
                }
            }

            public void SetData(string csv)
            {
                this.csv = csv;
                list = ConvertCsv(csv);
            }

            public void SetData(List<string> list)
            {
                csv = ConvertList(list);
                this.list = list;
            }

            /// <summary>
            /// This has the same replace-or-append behaviour as the int version. A negative pos
            /// leaves the list unchanged, though csv is still rebuilt.
            /// </summary>
            public void SetData(int pos, string data)
            {
                if (pos >= 0 && pos < list.Count)
                {
                    list.RemoveAt(pos);
                    list.Insert(pos, data);
                }
                else if (pos >= list.Count)
                {
                    list.Add(data);
                }

                csv = ConvertList(list);
            }

            /// <summary>
            /// Every comma-separated part is kept after trimming, including empty ones. For
            /// example, "a,,b " gives "a", "", "b", and an empty string gives one empty entry.
            /// </summary>
            public List<string> ConvertCsv(string csv)
            {
                if (csv == null)
                {
                    return null;
                }

                string[] splits = csv.Split(',');
                List<string> returnedList = new List<string>();
                for (int i = 0; i < splits.Length; i++)
                {
                    returnedList.Add(splits[i].Trim());
                }
                return returnedList;
            }

            /// <summary>
            /// Entries are joined as given. An entry that contains a comma would split into two
            /// entries when the string is parsed again.
            /// </summary>
            public string ConvertList(List<string> list)
            {
                if (list == null)
                {
                    return null;
                }

                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                    {
                        stringBuilder.Append(",");
                    }

                    stringBuilder.Append(list[i]);
                }

                return stringBuilder.ToString();
            }
        }
    }
}
