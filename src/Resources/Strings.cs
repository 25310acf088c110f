/*
 * Exposes the plugin's named text resources as read-only static string properties. Each getter
 * passes one fixed key to StringLoader.LoadString and returns the result unchanged. The class
 * holds no state, so every read makes a fresh loader call, and it adds no caching, fallback or
 * formatting. In every getter the key literal is spelled exactly like the property name, and only
 * that literal decides which resource is fetched. CODE_ANALYSIS is defined first because
 * SuppressMessageAttribute is conditional on that symbol; without it the CA1811 suppressions on
 * the properties would be dropped at compile time.
 */
#define CODE_ANALYSIS

namespace Elnolin.Plugins.FaceRecognition.Resources
{
    using System.Diagnostics.CodeAnalysis;

    using Elnolin.Sdk.Resources;

    /// <summary>
    /// Static and internal: no instance can be created, and although the properties are declared
    /// public, the internal class keeps them inside this assembly. Every member follows the same
    /// shape, so a new entry means copying one property and keeping its key literal identical to
    /// its name.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// IDS_PLUGIN_FACES_FACES
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_FACES
        { 
            get 
            {
                // Each read calls the loader again with this key; nothing is stored here, so two
                // reads make two lookups.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_FACES");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_SCANNING
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_SCANNING
        { 
            get 
            {
                // The literal, not the property name, picks the resource, so renaming the property
                // changes call sites but not the lookup.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_SCANNING");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_INDEXING_FACES
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_INDEXING_FACES
        { 
            get 
            {
                // The loader's result is returned as is; this getter adds no null check or default
                // text of its own.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_INDEXING_FACES");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_INDEXING_PROGRESS_DETAIL
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_INDEXING_PROGRESS_DETAIL
        { 
            get 
            {
                // There is no setter, so callers can read this text but can never replace it
                // through this class.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_INDEXING_PROGRESS_DETAIL");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_PERSON
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_PERSON
        { 
            get 
            {
                // The key matches the property name character for character, as in every getter
                // here.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_PERSON");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_CREATEGROUP
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_CREATEGROUP
        { 
            get 
            {
                // This key and IDS_PLUGIN_FACES_TOOLTIP_CREATEGROUP are distinct literals, so the
                // two are looked up independently.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_CREATEGROUP");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_CREATEGROUP_DEFAULTNAME
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_CREATEGROUP_DEFAULTNAME
        { 
            get 
            {
                // Because nothing is cached, whatever the loader returns for this key at the
                // moment of the read is what the caller gets.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_CREATEGROUP_DEFAULTNAME");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_CREATEGROUP_DESC1
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_CREATEGROUP_DESC1
        { 
            get 
            {
                // Note the DESC suffix here, unlike DES in the NOTTAG keys and DESCRIPTION in the
                // ADD_MISSING keys; each literal must be spelled exactly as it is.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_CREATEGROUP_DESC1");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_CREATEGROUP_DESC2
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_CREATEGROUP_DESC2
        { 
            get 
            {
                // Second of the two CREATEGROUP_DESC keys; each number is a separate resource with
                // its own lookup.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_CREATEGROUP_DESC2");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_CREATEGROUP_EXIST
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_CREATEGROUP_EXIST
        { 
            get 
            {
                // Fetched on demand through the static getter; no instance of the class is
                // involved.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_CREATEGROUP_EXIST");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_CREATEPERSON_EXIST
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_CREATEPERSON_EXIST
        { 
            get 
            {
                // Spelled CREATEPERSON with no underscore, unlike most multiword keys, so a search
                // for CREATE_PERSON will not find it.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_CREATEPERSON_EXIST");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_TOOLTIP_FACEDETECTING
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_TOOLTIP_FACEDETECTING
        { 
            get 
            {
                // The TOOLTIP_ prefix is part of the key itself; the loader receives the whole
                // literal unchanged.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_TOOLTIP_FACEDETECTING");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_TOOLTIP_CANCELDETECTING
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_TOOLTIP_CANCELDETECTING
        { 
            get 
            {
                // Another TOOLTIP_ key; as everywhere here, the getter simply forwards the literal
                // and returns what comes back.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_TOOLTIP_CANCELDETECTING");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_TOOLTIP_CREATEGROUP
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_TOOLTIP_CREATEGROUP
        { 
            get 
            {
                // Shares its tail with IDS_PLUGIN_FACES_CREATEGROUP but is a different key, so
                // changing one resource leaves the other alone.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_TOOLTIP_CREATEGROUP");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_TOOLTIP_PHOTOVIEW_ON
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_TOOLTIP_PHOTOVIEW_ON
        { 
            get 
            {
                // The _ON suffix belongs to the key; IDS_PLUGIN_FACES_PHOTOVIEW without it is a
                // separate resource with its own property.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_TOOLTIP_PHOTOVIEW_ON");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_TOOLTIP_FACEVIEW_ON
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_TOOLTIP_FACEVIEW_ON
        { 
            get 
            {
                // Pairs in spelling with IDS_PLUGIN_FACES_FACEVIEW, yet each has its own literal
                // and its own loader call.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_TOOLTIP_FACEVIEW_ON");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_FOLDER
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_FOLDER
        { 
            get 
            {
                // The getter has no branches, so the result depends only on this literal and on
                // what the loader returns for it.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_FOLDER");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_YEAR
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_YEAR
        { 
            get 
            {
                // Like every property here, this read costs one LoadString call each time it is
                // evaluated.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_YEAR");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_MONTH
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_MONTH
        { 
            get 
            {
                // The key is hard-coded in the getter, so nothing the caller passes can change
                // which resource is requested.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_MONTH");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_DAY
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_DAY
        { 
            get 
            {
                // Kept in step with its name; if the literal is edited alone, the property keeps
                // its name but reads another resource.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_DAY");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_RECENT
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_RECENT
        { 
            get 
            {
                // Returned directly, with no trimming or formatting applied by this class.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_RECENT");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_OVERVIEW
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_OVERVIEW
        { 
            get 
            {
                // Read-only static access; the class offers no way to set or override this value
                // at run time.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_OVERVIEW");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_UNDEFINED_DATE
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_UNDEFINED_DATE
        { 
            get 
            {
                // One fixed literal per getter; this one is requested exactly as spelled,
                // underscores included.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_UNDEFINED_DATE");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_TODAY
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_TODAY
        { 
            get 
            {
                // Each access goes through the loader again, so repeated reads in a loop repeat
                // the lookup.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_TODAY");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_YESTERDAY
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_YESTERDAY
        { 
            get 
            {
                // Whatever the loader yields for this key passes straight through to the caller.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_YESTERDAY");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_EARLIER_THIS_WEEK
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_EARLIER_THIS_WEEK
        { 
            get 
            {
                // The whole literal, including the words after the prefix, is the lookup key;
                // shortening it would request a different resource.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_EARLIER_THIS_WEEK");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_EARLIER_THIS_MONTH
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_EARLIER_THIS_MONTH
        { 
            get 
            {
                // Distinct key from the other EARLIER_THIS_ entries, each of which makes its own
                // loader call.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_EARLIER_THIS_MONTH");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_EARLIER_THIS_YEAR
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_EARLIER_THIS_YEAR
        { 
            get 
            {
                // Same pattern again: fixed key in, loader result out, nothing stored.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_EARLIER_THIS_YEAR");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_A_LONG_TIME_AGO
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_A_LONG_TIME_AGO
        { 
            get 
            {
                // The longest of these keys still follows the rule that the literal mirrors the
                // property name exactly.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_A_LONG_TIME_AGO");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ALL
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ALL
        { 
            get 
            {
                // A short key of its own; IDS_PLUGIN_FACES_ALL_FACES is a separate literal and is
                // not derived from this one.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ALL");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_CONFIRMED
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_CONFIRMED
        { 
            get 
            {
                // Differs from IDS_MEDIA_INFO_CONFIRMED only in prefix; the two are looked up
                // separately and may hold different text.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_CONFIRMED");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_SUGGESTED
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_SUGGESTED
        { 
            get 
            {
                // Differs from IDS_MEDIA_INFO_SUGGESTED only in prefix, so each is its own
                // resource.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_SUGGESTED");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ALL_FACES
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ALL_FACES
        { 
            get 
            {
                // Separate from IDS_PLUGIN_FACES_ALL; the loader sees the full literal, suffix
                // included.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ALL_FACES");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ALSOSUGGESTED
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ALSOSUGGESTED
        { 
            get 
            {
                // Spelled ALSOSUGGESTED as one word, so the literal must keep that exact form to
                // reach its resource.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ALSOSUGGESTED");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_NOTPERSONFACE
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_NOTPERSONFACE
        { 
            get 
            {
                // Contained inside IDS_PLUGIN_FACES_THIS_IS_NOTPERSONFACE, yet it is a distinct
                // key and lookup.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_NOTPERSONFACE");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_THIS_IS_NOTPERSONFACE
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_THIS_IS_NOTPERSONFACE
        { 
            get 
            {
                // Longer than both IDS_PLUGIN_FACES_NOTPERSONFACE and
                // IDS_PLUGIN_FACES_THIS_IS_NOT, and looked up on its own.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_THIS_IS_NOTPERSONFACE");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_SWITCH_ON_DETECTION
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_SWITCH_ON_DETECTION
        { 
            get 
            {
                // The getter keeps no state, so reads from any thread share nothing inside this
                // class.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_SWITCH_ON_DETECTION");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_NOTTAG_DES0
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_NOTTAG_DES0
        { 
            get 
            {
                // The NOTTAG_DES numbering starts at 0 and runs to 3, unlike the STEP keys below,
                // which start at 1.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_NOTTAG_DES0");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_NOTTAG_DES1
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_NOTTAG_DES1
        { 
            get 
            {
                // Second of the four NOTTAG_DES keys; each number is a separate resource and a
                // separate call.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_NOTTAG_DES1");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_NOTTAG_DES2
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_NOTTAG_DES2
        { 
            get 
            {
                // Third of the NOTTAG_DES keys, fetched on every read like the rest.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_NOTTAG_DES2");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_NOTTAG_DES3
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_NOTTAG_DES3
        { 
            get 
            {
                // Last of the NOTTAG_DES keys, ending at 3.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_NOTTAG_DES3");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_NOTTAG_STEP1
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_NOTTAG_STEP1
        { 
            get 
            {
                // The NOTTAG_STEP keys run from 1 to 6; this is the first.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_NOTTAG_STEP1");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_NOTTAG_STEP2
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_NOTTAG_STEP2
        { 
            get 
            {
                // STEP2 of the NOTTAG series, requested by its full literal.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_NOTTAG_STEP2");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_NOTTAG_STEP3
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_NOTTAG_STEP3
        { 
            get 
            {
                // STEP3, forwarded to the loader unchanged.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_NOTTAG_STEP3");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_NOTTAG_STEP4
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_NOTTAG_STEP4
        { 
            get 
            {
                // STEP4; as with its siblings, no caching here.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_NOTTAG_STEP4");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_NOTTAG_STEP5
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_NOTTAG_STEP5
        { 
            get 
            {
                // STEP5 of the series, one loader call per read.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_NOTTAG_STEP5");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_NOTTAG_STEP6
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_NOTTAG_STEP6
        { 
            get 
            {
                // STEP6 closes the NOTTAG_STEP numbering; no STEP0 exists in this class.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_NOTTAG_STEP6");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_SHOW_DIALOG
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_SHOW_DIALOG
        { 
            get 
            {
                // Plain forwarding getter; the result is whatever the loader holds under this
                // exact key.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_SHOW_DIALOG");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_NOTTAG_DRAG_AND_DROP
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_NOTTAG_DRAG_AND_DROP
        { 
            get 
            {
                // Also uses the NOTTAG prefix, but with a word suffix rather than a number, so it
                // sits outside the numbered series.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_NOTTAG_DRAG_AND_DROP");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_PHOTOVIEW
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_PHOTOVIEW
        { 
            get 
            {
                // The bare view key; the TOOLTIP_..._ON variant is a separate entry with a
                // different literal.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_PHOTOVIEW");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_FACEVIEW
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_FACEVIEW
        { 
            get 
            {
                // Counterpart in spelling to the PHOTOVIEW key, looked up independently of it.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_FACEVIEW");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_MULTIPLE_PERSONS
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_MULTIPLE_PERSONS
        { 
            get 
            {
                // Returned unmodified; callers that need to insert values into the text must do so
                // themselves.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_MULTIPLE_PERSONS");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_NAME_FACE
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_NAME_FACE
        { 
            get 
            {
                // The literal here is the only input to the lookup; the getter takes no arguments.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_NAME_FACE");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_START_NAMING_FACES
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_START_NAMING_FACES
        { 
            get 
            {
                // Another stateless forwarding getter; each access reaches the loader.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_START_NAMING_FACES");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ADD_FACE
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ADD_FACE
        { 
            get 
            {
                // Distinct from IDS_PLUGIN_FACES_ADD_MISSING_ADD_FACE, which contains this key's
                // tail but is requested separately.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ADD_FACE");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_RENAME_PERSON
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_RENAME_PERSON
        { 
            get 
            {
                // Distinct from IDS_PLUGIN_FACES_RENAME_THIS_PERSON and
                // IDS_PLUGIN_FACES_RENAME_PERSON_GROUP; all three are separate lookups.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_RENAME_PERSON");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_REMOVE_PERSON
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_REMOVE_PERSON
        { 
            get 
            {
                // REMOVE and DELETE keys are different literals here, so each reads its own
                // resource.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_REMOVE_PERSON");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_DELETE_PERSON
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_DELETE_PERSON
        { 
            get 
            {
                // Differs from IDS_PLUGIN_FACES_DELETE_PERSONS by a single trailing S; the two
                // keys are easy to mix up.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_DELETE_PERSON");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_DELETE_PERSONS
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_DELETE_PERSONS
        { 
            get 
            {
                // The plural form of the previous key, spelled with an added S, and looked up
                // separately.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_DELETE_PERSONS");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_REMOVE_GROUP_PERSON
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_REMOVE_GROUP_PERSON
        { 
            get 
            {
                // Shares its start with IDS_PLUGIN_FACES_REMOVE_GROUP_PERSON_HEADTITLE, which is a
                // separate key.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_REMOVE_GROUP_PERSON");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_REMOVE_GROUP_PERSON_HEADTITLE
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_REMOVE_GROUP_PERSON_HEADTITLE
        { 
            get 
            {
                // The _HEADTITLE suffix makes this a distinct resource from the shorter
                // REMOVE_GROUP_PERSON key.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_REMOVE_GROUP_PERSON_HEADTITLE");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ADDTO_GROUP
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ADDTO_GROUP
        { 
            get 
            {
                // Spelled ADDTO with no underscore between the words, and the literal must keep
                // it.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ADDTO_GROUP");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ADDTO_GROUP_MANY
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ADDTO_GROUP_MANY
        { 
            get 
            {
                // The _MANY variant is its own key, not derived from IDS_PLUGIN_FACES_ADDTO_GROUP
                // at run time.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ADDTO_GROUP_MANY");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_CONFIRM_ALL
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_CONFIRM_ALL
        { 
            get 
            {
                // Separate from IDS_PLUGIN_FACES_CONFIRM; the loader receives the full literal
                // with _ALL.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_CONFIRM_ALL");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_CHANGE_PERSON_PHOTO
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_CHANGE_PERSON_PHOTO
        { 
            get 
            {
                // Forwarded unchanged; this class holds no copy of the returned string between
                // reads.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_CHANGE_PERSON_PHOTO");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_FACE_DETECTION
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_FACE_DETECTION
        { 
            get 
            {
                // Each read of this static property makes one loader call.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_FACE_DETECTION");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_DISABLE_AUTO_DETECTION
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_DISABLE_AUTO_DETECTION
        { 
            get 
            {
                // The key is fixed at compile time; only the loader's contents can change what
                // this property returns.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_DISABLE_AUTO_DETECTION");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_DELETE_GROUP
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_DELETE_GROUP
        { 
            get 
            {
                // Distinct from IDS_PLUGIN_FACES_DELETE_PERSON_GROUP and from the _QUESTION
                // variant below.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_DELETE_GROUP");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_DELETE_GROUP_QUESTION
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_DELETE_GROUP_QUESTION
        { 
            get 
            {
                // The _QUESTION suffix gives this its own resource, apart from
                // IDS_PLUGIN_FACES_DELETE_GROUP.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_DELETE_GROUP_QUESTION");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_REMOVE
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_REMOVE
        { 
            get 
            {
                // The shortest REMOVE key; longer REMOVE_ keys are separate literals and never
                // fall back to this one.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_REMOVE");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_CONFIRM
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_CONFIRM
        { 
            get 
            {
                // Separate from IDS_PLUGIN_FACES_CONFIRM_ALL and IDS_PLUGIN_FACES_CONFIRMED
                // despite the shared start.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_CONFIRM");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_REMOVE_PERSON_QUESTION
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_REMOVE_PERSON_QUESTION
        { 
            get 
            {
                // Another _QUESTION key, looked up on its own like
                // IDS_PLUGIN_FACES_DELETE_GROUP_QUESTION.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_REMOVE_PERSON_QUESTION");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ADD_MISSING_PERSONS
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ADD_MISSING_PERSONS
        { 
            get 
            {
                // The ADD_MISSING_ keys form a set of separate literals; each makes its own loader
                // call.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ADD_MISSING_PERSONS");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ADD_MISSING_ADD_FACE
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ADD_MISSING_ADD_FACE
        { 
            get 
            {
                // Note the repeated ADD in the literal; it must stay exactly as spelled to match
                // its resource.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ADD_MISSING_ADD_FACE");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ADD_MISSING_FACES_DESCRIPTION1
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ADD_MISSING_FACES_DESCRIPTION1
        { 
            get 
            {
                // Uses the full word DESCRIPTION with a number, unlike the DESC and DES suffixes
                // elsewhere.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ADD_MISSING_FACES_DESCRIPTION1");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ADD_MISSING_FACES_DESCRIPTION2
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ADD_MISSING_FACES_DESCRIPTION2
        { 
            get 
            {
                // Second of the ADD_MISSING_FACES_DESCRIPTION keys, requested separately from the
                // first.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ADD_MISSING_FACES_DESCRIPTION2");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ADD
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ADD
        { 
            get 
            {
                // The bare ADD key; it is unrelated at lookup time to the many longer keys that
                // begin with ADD.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ADD");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_CLOSE
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_CLOSE
        { 
            get 
            {
                // The result passes straight through; no fallback text is supplied by this getter.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_CLOSE");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ADD_NAME
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ADD_NAME
        { 
            get 
            {
                // Separate from IDS_PLUGIN_FACES_ENTER_A_NAME and from the start-page hint key;
                // each has its own literal.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ADD_NAME");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ENTER_A_NAME
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ENTER_A_NAME
        { 
            get 
            {
                // A fixed literal and a single loader call per read, as throughout the class.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ENTER_A_NAME");
            } 
        }

		/// <summary>
        /// IDS_PLUGIN_FACES_STARTPAGETASK_SHOW_FACES
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_STARTPAGETASK_SHOW_FACES
        { 
            get 
            {
                // Spelled STARTPAGETASK as one word, while the later start-page keys use
                // STARTPAGE_TASK; the two forms are not interchangeable.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_STARTPAGETASK_SHOW_FACES");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_MOVE_FACE_TO
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_MOVE_FACE_TO
        { 
            get 
            {
                // Fetched on every access; this class does not hold on to the text.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_MOVE_FACE_TO");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_BUBBLE
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_BUBBLE
        { 
            get 
            {
                // A single-word suffix key, looked up exactly as written.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_BUBBLE");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ERROR_CROP_FACE_READ_ONLY
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ERROR_CROP_FACE_READ_ONLY
        { 
            get 
            {
                // The ERROR_CROP_FACE_ keys are each separate resources; this one ends in
                // READ_ONLY.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ERROR_CROP_FACE_READ_ONLY");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ERROR_CROP_FACE_WRITE_ACCESS
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ERROR_CROP_FACE_WRITE_ACCESS
        { 
            get 
            {
                // Second ERROR_CROP_FACE_ key, with the WRITE_ACCESS suffix.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ERROR_CROP_FACE_WRITE_ACCESS");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ERROR_CROP_FACE__WRITE_GENERAL
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ERROR_CROP_FACE__WRITE_GENERAL
        { 
            get 
            {
                // This key has a double underscore before WRITE, in both the literal and the
                // property name; a single underscore would request a different resource.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ERROR_CROP_FACE__WRITE_GENERAL");
            } 
        }

        /// <summary>
        /// IDS_MEDIA_INFO_FACES_SELECTED
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_MEDIA_INFO_FACES_SELECTED
        { 
            get 
            {
                // One of the three keys in this class that use the IDS_MEDIA_INFO_ prefix instead
                // of IDS_PLUGIN_FACES_; the literal still matches the property name.
                return StringLoader.LoadString("IDS_MEDIA_INFO_FACES_SELECTED");
            } 
        }

        /// <summary>
        /// IDS_MEDIA_INFO_CONFIRMED
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_MEDIA_INFO_CONFIRMED
        { 
            get 
            {
                // IDS_MEDIA_INFO_ counterpart of IDS_PLUGIN_FACES_CONFIRMED, requested as a
                // separate key.
                return StringLoader.LoadString("IDS_MEDIA_INFO_CONFIRMED");
            } 
        }

        /// <summary>
        /// IDS_MEDIA_INFO_SUGGESTED
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_MEDIA_INFO_SUGGESTED
        { 
            get 
            {
                // Last of the IDS_MEDIA_INFO_ keys, separate from IDS_PLUGIN_FACES_SUGGESTED.
                return StringLoader.LoadString("IDS_MEDIA_INFO_SUGGESTED");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_GROUP_EMPTY_PROMPT1
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_GROUP_EMPTY_PROMPT1
        { 
            get 
            {
                // The GROUP_EMPTY_PROMPT keys are numbered 1 and 2; each is its own resource.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_GROUP_EMPTY_PROMPT1");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_GROUP_EMPTY_PROMPT2
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_GROUP_EMPTY_PROMPT2
        { 
            get 
            {
                // Second GROUP_EMPTY_PROMPT key, fetched independently of the first.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_GROUP_EMPTY_PROMPT2");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_FACE_DETAIL_EMPTY
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_FACE_DETAIL_EMPTY
        { 
            get 
            {
                // Returned exactly as the loader provides it, with no adjustment in this class.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_FACE_DETAIL_EMPTY");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_PERSON_GROUP
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_PERSON_GROUP
        { 
            get 
            {
                // Separate from the DELETE_ and RENAME_ PERSON_GROUP keys that end the same way.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_PERSON_GROUP");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_THIS_IS_NOT
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_THIS_IS_NOT
        { 
            get 
            {
                // A prefix of IDS_PLUGIN_FACES_THIS_IS_NOTPERSONFACE in spelling, but a distinct
                // key with its own lookup.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_THIS_IS_NOT");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_RENAME_THIS_PERSON
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_RENAME_THIS_PERSON
        { 
            get 
            {
                // Differs from IDS_PLUGIN_FACES_RENAME_PERSON by the word THIS; the loader treats
                // them as unrelated keys.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_RENAME_THIS_PERSON");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_SHOW_PHOTOS_OF
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_SHOW_PHOTOS_OF
        { 
            get 
            {
                // Stateless getter: no fields are read or written, only this literal is forwarded.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_SHOW_PHOTOS_OF");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_MARK
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_MARK
        { 
            get 
            {
                // The bare MARK key; UNMARK and the _MANY forms are separate literals.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_MARK");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_UNMARK
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_UNMARK
        { 
            get 
            {
                // UN plus MARK is spelled as one word here, and the literal must keep it that way.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_UNMARK");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_MARK_MANY
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_MARK_MANY
        { 
            get 
            {
                // The _MANY variant of MARK, looked up separately rather than built from the
                // single form.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_MARK_MANY");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_UNMARK_MANY
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_UNMARK_MANY
        { 
            get 
            {
                // The _MANY variant of UNMARK, its own key and its own loader call.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_UNMARK_MANY");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_PERSONS_COUNT
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_PERSONS_COUNT
        { 
            get 
            {
                // Separate from IDS_PLUGIN_FACES_ONE_PERSON; the class picks neither by count,
                // callers choose which property to read.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_PERSONS_COUNT");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ONE_PERSON
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ONE_PERSON
        { 
            get 
            {
                // Single-person counterpart of the PERSONS_COUNT key, fetched by its own literal.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ONE_PERSON");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_PERSONS_ADD_COUNT
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_PERSONS_ADD_COUNT
        { 
            get 
            {
                // Separate from IDS_PLUGIN_FACES_ADD_ONE_PERSON; any choice between them is left
                // to the caller.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_PERSONS_ADD_COUNT");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_ADD_ONE_PERSON
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_ADD_ONE_PERSON
        { 
            get 
            {
                // Single-person counterpart of the PERSONS_ADD_COUNT key, with its own lookup.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_ADD_ONE_PERSON");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_DELETE_PERSON_GROUP
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_DELETE_PERSON_GROUP
        { 
            get 
            {
                // Ends like IDS_PLUGIN_FACES_PERSON_GROUP but is a separate key, as is the RENAME_
                // form that follows.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_DELETE_PERSON_GROUP");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_RENAME_PERSON_GROUP
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_RENAME_PERSON_GROUP
        { 
            get 
            {
                // Its own literal, not composed at run time from the RENAME_PERSON and
                // PERSON_GROUP keys.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_RENAME_PERSON_GROUP");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_CONFIRMED_PHOTOS
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_CONFIRMED_PHOTOS
        { 
            get 
            {
                // The _PHOTOS suffix separates this from IDS_PLUGIN_FACES_CONFIRMED and
                // IDS_MEDIA_INFO_CONFIRMED.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_CONFIRMED_PHOTOS");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_SUGGESTED_PHOTOS
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_SUGGESTED_PHOTOS
        { 
            get 
            {
                // The _PHOTOS suffix separates this from the two other SUGGESTED keys.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_SUGGESTED_PHOTOS");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_SHOW_ALL_PERSON
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_SHOW_ALL_PERSON
        { 
            get 
            {
                // The SHOW_..._PERSON keys are three separate literals; this one reads ALL.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_SHOW_ALL_PERSON");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_SHOW_NAMED_PERSON
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_SHOW_NAMED_PERSON
        { 
            get 
            {
                // SHOW_NAMED_PERSON, looked up independently of the ALL and UNNAMED forms.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_SHOW_NAMED_PERSON");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_SHOW_UNNAMED_PERSON
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_SHOW_UNNAMED_PERSON
        { 
            get 
            {
                // UNNAMED is spelled as one word in the key, as is NAMED in its sibling.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_SHOW_UNNAMED_PERSON");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_SIMILAR_UNNAMED_PERSON
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_SIMILAR_UNNAMED_PERSON
        { 
            get 
            {
                // Separate from IDS_PLUGIN_FACES_SHOW_UNNAMED_PERSON despite the shared
                // UNNAMED_PERSON tail.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_SIMILAR_UNNAMED_PERSON");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_STARTPAGE_TASK_HEADER
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_STARTPAGE_TASK_HEADER
        { 
            get 
            {
                // Uses STARTPAGE_TASK with an underscore, unlike the earlier STARTPAGETASK key;
                // keep each spelling as it is.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_STARTPAGE_TASK_HEADER");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_STARTPAGE_TASK_TEXT_NAMED_PERSONS
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_STARTPAGE_TASK_TEXT_NAMED_PERSONS
        { 
            get 
            {
                // Another STARTPAGE_TASK_ key, requested by its full literal.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_STARTPAGE_TASK_TEXT_NAMED_PERSONS");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_STARTPAGE_TASK_TEXTBOX_HINT_ENTER_NAME
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_STARTPAGE_TASK_TEXTBOX_HINT_ENTER_NAME
        { 
            get 
            {
                // The longest STARTPAGE_TASK_ key; the TEXTBOX_HINT part is part of the literal,
                // not added by the getter.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_STARTPAGE_TASK_TEXTBOX_HINT_ENTER_NAME");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_STARTPAGE_TASK_LINK_SWITCH_TO_FACES
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_STARTPAGE_TASK_LINK_SWITCH_TO_FACES
        { 
            get 
            {
                // Each STARTPAGE_TASK_ key is a separate loader call; nothing is shared between
                // them.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_STARTPAGE_TASK_LINK_SWITCH_TO_FACES");
            } 
        }

        /// <summary>
        /// IDS_PLUGIN_FACES_FACE_UPGRADE
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string IDS_PLUGIN_FACES_FACE_UPGRADE
        { 
            get 
            {
                // The final entry follows the same rule as every other: one fixed literal, one
                // LoadString call per read, result returned unchanged.
                return StringLoader.LoadString("IDS_PLUGIN_FACES_FACE_UPGRADE");
            } 
        }
    }
}
