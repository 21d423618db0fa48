/*
 * Every instance reads one static table that maps each IDS_ key to its English text, so all
 * commands given a VTexts see the same wording.
 */
using System.Collections.Generic;
using Library;

namespace ZWTraffic.Vertical
{
    /// <summary>The English texts of the vertical-signs module.</summary>
    public class VTexts : ITextProvider
    {
        /// <summary>
        /// Keys use the default case-sensitive comparer, so an id must be spelled exactly as listed
        /// here; the table is filled once, when the type is first used.
        /// </summary>
        static readonly Dictionary<string, string> texts = new Dictionary<string, string>
        {
            { "IDS_LicenseExpired", "Your ZWTraffic licence has expired or could not be obtained." },
            { "IDS_OppositeSign_Prompt", "Add the opposite sign to the post or replace the sign" },
            { "IDS_Add", "Add" },
            { "IDS_OppositeSign_Replace", "Replace" },
            { "IDS_OppositeSign_Choice", "Select a sign" },
            { "IDS_CopySign_InvalidSelection_error", "The selected object is not a sign that can be turned." },
            { "IDS_OppositeSign_InvalidOppositeSign", "This sign has no opposite sign." },
            { "IDS_OppositeSign_B", "B - Prohibitory signs" },
            { "IDS_OppositeSign_C", "C - Mandatory signs" },
            { "IDS_OppositeSign_D", "D - Informative signs" },
            { "IDS_OppositeSign_T", "T - Supplementary plates" },
            { "IDS_T6_First_prompt", "Specify the first point of the road" },
            { "IDS_NextPoint_prompt", "Specify the next point or press Enter to finish" },
            { "IDS_Select", "Select" },
            { "IDS_SelectPolyToConvert", "Select a polyline, arc or line to convert" },
            { "IDS_NotAPolyline", "The selected object is not a polyline, arc or line." },
        };

        /// <summary>
        /// A key missing from the table throws KeyNotFoundException rather than giving null or
        /// echoing the key, and a null id throws ArgumentNullException, so each prompt a command
        /// shows must have an entry here.
        /// </summary>
        public string get(string id) { return texts[id]; }
    }
}
