/*
 * Holds the program's user-scoped settings as typed properties over the key-value store of
 * ApplicationSettingsBase, all reached through one shared, synchronized instance. Each getter
 * reads this[name] and casts the boxed value to double, int, bool or string, and each setter boxes
 * its value back under the same name. A value starts from its DefaultSettingValue text, which is
 * parsed into the property type with invariant culture; a value saved for the user then takes its
 * place. Assignments stay in memory until Save is called on the instance, Reload discards unsaved
 * ones, and Reset returns every setting to its default text.
 */
namespace dalsavan.Properties {
    
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Built once by the static initializer the first time the type is used. Synchronized wraps
        /// the instance so each indexer call runs under a lock. A read followed by a write, such as
        /// AddNb = AddNb + 1, is still two separate calls and is not atomic as a whole. The cast is
        /// needed because Synchronized is declared to return the base type.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Every caller gets this same object, so a value written through Default is seen by all
        /// later readers at once, even before any Save.
        /// </summary>
        public static Settings Default {
            get { return defaultInstance; }
        }
        
        /// <summary>
        /// The key string "A0comp" must match the property name exactly. ApplicationSettingsBase
        /// builds its list of settings from the properties that carry a scope attribute, and an
        /// indexer key with no matching property throws SettingsPropertyNotFoundException. Renaming
        /// the property without also renaming the key would break both the getter and the setter.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double A0comp {
            // The unboxing cast succeeds because the store holds a boxed double, deserialized from
            // the saved text or the default; with nothing saved, "0" yields 0.0.
            get { return ((double)(this["A0comp"])); }
            // Changes only the in-memory value; the user's settings file is rewritten only when
            // Save runs on the instance.
            set { this["A0comp"] = value; }
        }
        
        /// <summary>
        /// Stored under its own key, apart from A0comp. The comp and ref settings for indices 0 to
        /// 4 are ten independent doubles, and nothing here keeps a pair in step.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double A0ref {
            get { return ((double)(this["A0ref"])); }
            set { this["A0ref"] = value; }
        }
        
        /// <summary>
        /// As with every double here, a saved value is written out as invariant text and read back
        /// the same way on the next launch, so 0.5 round-trips as 0.5 whatever the user's locale.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double A1comp {
            get { return ((double)(this["A1comp"])); }
            set { this["A1comp"] = value; }
        }
        
        /// <summary>
        /// Reset on the instance puts this back to 0.0, as it does for every setting whose default
        /// text is "0".
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double A1ref {
            get { return ((double)(this["A1ref"])); }
            set { this["A1ref"] = value; }
        }
        
        /// <summary>
        /// Index 2 of the comp series; reads give 0.0 until a value is assigned or loaded from the
        /// user's saved settings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double A2comp {
            get { return ((double)(this["A2comp"])); }
            set { this["A2comp"] = value; }
        }
        
        /// <summary>
        /// Shares only its index with A2comp: writing one of the two leaves the other as it was.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double A2ref {
            get { return ((double)(this["A2ref"])); }
            set { this["A2ref"] = value; }
        }
        
        /// <summary>
        /// Index 3 of the comp series, a plain double with no range check, so negative or very
        /// large values are stored as given.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double A3comp {
            get { return ((double)(this["A3comp"])); }
            set { this["A3comp"] = value; }
        }
        
        /// <summary>
        /// Reload on the instance drops an unsaved assignment to this key and rereads the saved
        /// value, or the default 0.0 if nothing was saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double A3ref {
            get { return ((double)(this["A3ref"])); }
            set { this["A3ref"] = value; }
        }
        
        /// <summary>
        /// Highest comp index declared; there is no A5comp, so the series ends at 4.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double A4comp {
            get { return ((double)(this["A4comp"])); }
            set { this["A4comp"] = value; }
        }
        
        /// <summary>
        /// Closes the ten-setting series that begins at A0comp; like the others it is user-scoped,
        /// so each user keeps a separate value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double A4ref {
            get { return ((double)(this["A4ref"])); }
            set { this["A4ref"] = value; }
        }
        
        /// <summary>
        /// String setting with an empty default. "AddIn" and "AddIn2" are distinct keys, so the two
        /// values are kept and saved independently.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AddIn {
            // The cast to string passes the stored reference through unchanged; a null that was
            // assigned comes back as null.
            get { return ((string)(this["AddIn"])); }
            set { this["AddIn"] = value; }
        }
        
        /// <summary>
        /// Companion of AddIn under its own key; assigning one never changes the other.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AddIn2 {
            get { return ((string)(this["AddIn2"])); }
            set { this["AddIn2"] = value; }
        }
        
        /// <summary>
        /// A double, unlike AddNb beside it, which is an int; a fraction such as 0.25 is kept here
        /// but would be lost if cast to int for AddNb.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AddIncr {
            get { return ((double)(this["AddIncr"])); }
            set { this["AddIncr"] = value; }
        }
        
        /// <summary>
        /// Int setting. A caller holding a double must cast it first, and (int)2.9 stores 2 because
        /// that cast truncates toward zero.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AddNb {
            // Unboxing must name the exact boxed type: a boxed int cannot be unboxed straight to
            // long or double, which is why each getter casts to its own declared type.
            get { return ((int)(this["AddNb"])); }
            set { this["AddNb"] = value; }
        }
        
        /// <summary>
        /// Named with Out where AddIn uses In; both are separate string keys that start empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AddOut {
            get { return ((string)(this["AddOut"])); }
            set { this["AddOut"] = value; }
        }
        
        /// <summary>
        /// The Add group has four strings — AddIn, AddIn2, AddOut and AddOut2 — and all of them
        /// start empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AddOut2 {
            get { return ((string)(this["AddOut2"])); }
            set { this["AddOut2"] = value; }
        }
        
        /// <summary>
        /// One of the two doubles in the Add group, with AddIncr; both read 0.0 until set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AddValue {
            get { return ((double)(this["AddValue"])); }
            set { this["AddValue"] = value; }
        }
        
        /// <summary>
        /// Kept as a string, not a number, so any text is stored and saved as entered; a caller
        /// that needs a number must parse it and handle a failed parse.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AnimAnnee {
            get { return ((string)(this["AnimAnnee"])); }
            set { this["AnimAnnee"] = value; }
        }
        
        /// <summary>
        /// One of the doubles whose default text is "1", so the first read gives 1.0 rather than
        /// 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double AnimCoef {
            get { return ((double)(this["AnimCoef"])); }
            set { this["AnimCoef"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0; the setter accepts any int, negative values included, since nothing
        /// here checks the range.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AnimDelay {
            get { return ((int)(this["AnimDelay"])); }
            set { this["AnimDelay"] = value; }
        }
        
        /// <summary>
        /// The default text "False" is parsed by the bool converter, so the first read returns
        /// false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AnimFits {
            get { return ((bool)(this["AnimFits"])); }
            set { this["AnimFits"] = value; }
        }
        
        /// <summary>
        /// Independent of AnimFits; nothing here stops both flags from being true at once.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AnimGIF {
            get { return ((bool)(this["AnimGIF"])); }
            set { this["AnimGIF"] = value; }
        }
        
        /// <summary>
        /// String key that starts empty; its value is saved exactly as assigned.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AnimInList {
            get { return ((string)(this["AnimInList"])); }
            set { this["AnimInList"] = value; }
        }
        
        /// <summary>
        /// A separate string key from AnimInList, with its own saved value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AnimInSpectres {
            get { return ((string)(this["AnimInSpectres"])); }
            set { this["AnimInSpectres"] = value; }
        }
        
        /// <summary>
        /// A string whose name differs from the doubles AnimJD1 and AnimJD2 by letter case and
        /// suffix; it holds text, not a number.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AnimJd {
            get { return ((string)(this["AnimJd"])); }
            set { this["AnimJd"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0, stored apart from the string AnimJd.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AnimJD1 {
            get { return ((double)(this["AnimJD1"])); }
            set { this["AnimJD1"] = value; }
        }
        
        /// <summary>
        /// Both AnimJD1 and AnimJD2 start at 0.0, so their difference is 0 until at least one of
        /// them is set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AnimJD2 {
            get { return ((double)(this["AnimJD2"])); }
            set { this["AnimJD2"] = value; }
        }
        
        /// <summary>
        /// Text setting, like AnimAnnee and AnimMois; nothing checks that the text forms a number.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AnimJour {
            get { return ((string)(this["AnimJour"])); }
            set { this["AnimJour"] = value; }
        }
        
        /// <summary>
        /// Double with default 0.0, paired by name with AnimLambda2.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AnimLambda1 {
            get { return ((double)(this["AnimLambda1"])); }
            set { this["AnimLambda1"] = value; }
        }
        
        /// <summary>
        /// Starts at 0.0 like AnimLambda1, so with defaults the two are equal and their difference
        /// is 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AnimLambda2 {
            get { return ((double)(this["AnimLambda2"])); }
            set { this["AnimLambda2"] = value; }
        }
        
        /// <summary>
        /// AnimAnnee, AnimMois and AnimJour are all strings, each saved exactly as entered.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AnimMois {
            get { return ((string)(this["AnimMois"])); }
            set { this["AnimMois"] = value; }
        }
        
        /// <summary>
        /// Int setting starting at 0; a caller that sizes a loop or an array from it gets zero
        /// items until it is set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AnimNombre {
            get { return ((int)(this["AnimNombre"])); }
            set { this["AnimNombre"] = value; }
        }
        
        /// <summary>
        /// String key that starts empty and is saved as entered.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AnimNomInterpol {
            get { return ((string)(this["AnimNomInterpol"])); }
            set { this["AnimNomInterpol"] = value; }
        }
        
        /// <summary>
        /// Another double whose default is 1.0 rather than 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double AnimStepJD {
            get { return ((double)(this["AnimStepJD"])); }
            set { this["AnimStepJD"] = value; }
        }
        
        /// <summary>
        /// Also defaults to 1.0; it and AnimStepJD are separate keys and can differ.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double AnimStepLambda {
            get { return ((double)(this["AnimStepLambda"])); }
            set { this["AnimStepLambda"] = value; }
        }
        
        /// <summary>
        /// String key; text assigned here is kept until it is overwritten, reset or reloaded.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AnimTitre {
            get { return ((string)(this["AnimTitre"])); }
            set { this["AnimTitre"] = value; }
        }
        
        /// <summary>
        /// Double that starts at 0.0, paired by name with AnimY2.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AnimY1 {
            get { return ((double)(this["AnimY1"])); }
            set { this["AnimY1"] = value; }
        }
        
        /// <summary>
        /// Both Y values start at 0.0, so they are equal until one of them is set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AnimY2 {
            get { return ((double)(this["AnimY2"])); }
            set { this["AnimY2"] = value; }
        }
        
        /// <summary>
        /// Declared between AnimY2 and BinCoef: the properties run in case-insensitive alphabetical
        /// order, which has no effect on lookup because every access goes by key string.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int bin_auto_value {
            get { return ((int)(this["bin_auto_value"])); }
            set { this["bin_auto_value"] = value; }
        }
        
        /// <summary>
        /// Int whose default text is "1", one of only four ints whose default is not 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int BinCoef {
            // Returns the boxed int unboxed; with nothing saved this is 1.
            get { return ((int)(this["BinCoef"])); }
            set { this["BinCoef"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false and is independent of BinReticule.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool BinFlag {
            get { return ((bool)(this["BinFlag"])); }
            set { this["BinFlag"] = value; }
        }
        
        /// <summary>
        /// BinHauteur is the only int whose default is 10.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int BinHauteur {
            get { return ((int)(this["BinHauteur"])); }
            set { this["BinHauteur"] = value; }
        }
        
        /// <summary>
        /// Empty-default string paired by name with BinOut.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BinIn {
            get { return ((string)(this["BinIn"])); }
            set { this["BinIn"] = value; }
        }
        
        /// <summary>
        /// Separate key from BinIn; writing one leaves the other as it was.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BinOut {
            get { return ((string)(this["BinOut"])); }
            set { this["BinOut"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false, distinct from SkyReticule further down.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool BinReticule {
            get { return ((bool)(this["BinReticule"])); }
            set { this["BinReticule"] = value; }
        }
        
        /// <summary>
        /// First of four int settings BinY1 to BinY4, all starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int BinY1 {
            get { return ((int)(this["BinY1"])); }
            set { this["BinY1"] = value; }
        }
        
        /// <summary>
        /// Independent of BinY1; nothing here enforces any order between them, so BinY2 may be
        /// smaller.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int BinY2 {
            get { return ((int)(this["BinY2"])); }
            set { this["BinY2"] = value; }
        }
        
        /// <summary>
        /// Third of the four; reads 0 until it is assigned.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int BinY3 {
            get { return ((int)(this["BinY3"])); }
            set { this["BinY3"] = value; }
        }
        
        /// <summary>
        /// Last of the BinY series; all four are saved under separate keys.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int BinY4 {
            get { return ((int)(this["BinY4"])); }
            set { this["BinY4"] = value; }
        }
        
        /// <summary>
        /// String key with an empty default; it begins the CFA group of five strings and one int.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CFAEntree {
            get { return ((string)(this["CFAEntree"])); }
            set { this["CFAEntree"] = value; }
        }
        
        /// <summary>
        /// Separate string key in the CFA group, saved as entered.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CFAFusion {
            get { return ((string)(this["CFAFusion"])); }
            set { this["CFAFusion"] = value; }
        }
        
        /// <summary>
        /// The only int in the CFA group; it starts at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int CFANombre {
            get { return ((int)(this["CFANombre"])); }
            set { this["CFANombre"] = value; }
        }
        
        /// <summary>
        /// Empty-default string in the CFA group.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CFASomme {
            get { return ((string)(this["CFASomme"])); }
            set { this["CFASomme"] = value; }
        }
        
        /// <summary>
        /// First of four numbered strings CFASortie1 to CFASortie4, each under its own key.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CFASortie1 {
            get { return ((string)(this["CFASortie1"])); }
            set { this["CFASortie1"] = value; }
        }
        
        /// <summary>
        /// Second of the numbered CFA strings; it starts empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CFASortie2 {
            get { return ((string)(this["CFASortie2"])); }
            set { this["CFASortie2"] = value; }
        }
        
        /// <summary>
        /// Third of the numbered CFA strings, independent of the others.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CFASortie3 {
            get { return ((string)(this["CFASortie3"])); }
            set { this["CFASortie3"] = value; }
        }
        
        /// <summary>
        /// Last numbered CFA string; there is no CFASortie5.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CFASortie4 {
            get { return ((string)(this["CFASortie4"])); }
            set { this["CFASortie4"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false; it sits after CFASortie4 because the declarations follow
        /// alphabetical order.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool check_file_exist {
            get { return ((bool)(this["check_file_exist"])); }
            set { this["check_file_exist"] = value; }
        }
        
        /// <summary>
        /// Double whose default is 1.0; it sits before CoefA0 because '_' sorts before 'A' when
        /// case is ignored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double coef_dark {
            get { return ((double)(this["coef_dark"])); }
            set { this["coef_dark"] = value; }
        }
        
        /// <summary>
        /// First of five doubles CoefA0 to CoefA4, all starting at 0.0; they share nothing with the
        /// A0comp to A4ref settings beyond the index digits.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double CoefA0 {
            get { return ((double)(this["CoefA0"])); }
            set { this["CoefA0"] = value; }
        }
        
        /// <summary>
        /// Second coefficient; every one of the five is stored and reset on its own.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double CoefA1 {
            get { return ((double)(this["CoefA1"])); }
            set { this["CoefA1"] = value; }
        }
        
        /// <summary>
        /// Middle coefficient of the five; it reads 0.0 until set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double CoefA2 {
            get { return ((double)(this["CoefA2"])); }
            set { this["CoefA2"] = value; }
        }
        
        /// <summary>
        /// Fourth coefficient, a double with no range limit.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double CoefA3 {
            get { return ((double)(this["CoefA3"])); }
            set { this["CoefA3"] = value; }
        }
        
        /// <summary>
        /// Last coefficient; there is no CoefA5.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double CoefA4 {
            get { return ((double)(this["CoefA4"])); }
            set { this["CoefA4"] = value; }
        }
        
        /// <summary>
        /// CompaStep is the only double whose default is 10, so its first read gives 10.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double CompaStep {
            get { return ((double)(this["CompaStep"])); }
            set { this["CompaStep"] = value; }
        }
        
        /// <summary>
        /// String key that starts empty, part of the Constante group.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConstanteEntree {
            get { return ((string)(this["ConstanteEntree"])); }
            set { this["ConstanteEntree"] = value; }
        }
        
        /// <summary>
        /// Separate string from ConstanteEntree, with its own saved value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConstanteResultat {
            get { return ((string)(this["ConstanteResultat"])); }
            set { this["ConstanteResultat"] = value; }
        }
        
        /// <summary>
        /// Double in the Constante group whose default is 1.0, not 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double ConstanteValeur {
            get { return ((double)(this["ConstanteValeur"])); }
            set { this["ConstanteValeur"] = value; }
        }
        
        /// <summary>
        /// String key starting empty, paired by name with ConvertFormatOut.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConvertFormatIn {
            get { return ((string)(this["ConvertFormatIn"])); }
            set { this["ConvertFormatIn"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ConvertFormatMode {
            get { return ((bool)(this["ConvertFormatMode"])); }
            set { this["ConvertFormatMode"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ConvertFormatNb {
            get { return ((int)(this["ConvertFormatNb"])); }
            set { this["ConvertFormatNb"] = value; }
        }
        
        /// <summary>
        /// Separate string key from ConvertFormatIn.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConvertFormatOut {
            get { return ((string)(this["ConvertFormatOut"])); }
            set { this["ConvertFormatOut"] = value; }
        }
        
        /// <summary>
        /// Lower-case key "cosme"; it is a different setting from COSME_NOM, COSME_FICHIER and
        /// COSME_RESULTAT.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string cosme {
            get { return ((string)(this["cosme"])); }
            set { this["cosme"] = value; }
        }
        
        /// <summary>
        /// String key starting empty; there is no Cosme2DNom1 among these settings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Cosme2DNom2 {
            get { return ((string)(this["Cosme2DNom2"])); }
            set { this["Cosme2DNom2"] = value; }
        }
        
        /// <summary>
        /// One of three upper-case COSME_ strings, each saved under its own key.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string COSME_FICHIER {
            get { return ((string)(this["COSME_FICHIER"])); }
            set { this["COSME_FICHIER"] = value; }
        }
        
        /// <summary>
        /// String setting that starts empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string COSME_NOM {
            get { return ((string)(this["COSME_NOM"])); }
            set { this["COSME_NOM"] = value; }
        }
        
        /// <summary>
        /// The last COSME_ string; all three start empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string COSME_RESULTAT {
            get { return ((string)(this["COSME_RESULTAT"])); }
            set { this["COSME_RESULTAT"] = value; }
        }
        
        /// <summary>
        /// String key paired by name with CosmicResult.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CosmicEntree {
            get { return ((string)(this["CosmicEntree"])); }
            set { this["CosmicEntree"] = value; }
        }
        
        /// <summary>
        /// Separate key from CosmicEntree; each keeps its own saved text.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CosmicResult {
            get { return ((string)(this["CosmicResult"])); }
            set { this["CosmicResult"] = value; }
        }
        
        /// <summary>
        /// First of four numbered strings Crop2DNom1 to Crop2DNom4.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Crop2DNom1 {
            get { return ((string)(this["Crop2DNom1"])); }
            set { this["Crop2DNom1"] = value; }
        }
        
        /// <summary>
        /// Second numbered Crop2D name, saved on its own.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Crop2DNom2 {
            get { return ((string)(this["Crop2DNom2"])); }
            set { this["Crop2DNom2"] = value; }
        }
        
        /// <summary>
        /// Third numbered Crop2D name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Crop2DNom3 {
            get { return ((string)(this["Crop2DNom3"])); }
            set { this["Crop2DNom3"] = value; }
        }
        
        /// <summary>
        /// Fourth and last numbered Crop2D name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Crop2DNom4 {
            get { return ((string)(this["Crop2DNom4"])); }
            set { this["Crop2DNom4"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0 in the Crop2D group.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Crop2DNombre {
            get { return ((int)(this["Crop2DNombre"])); }
            set { this["Crop2DNombre"] = value; }
        }
        
        /// <summary>
        /// String setting in the Crop2D group; like the others it starts empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Crop2DSourcePath {
            get { return ((string)(this["Crop2DSourcePath"])); }
            set { this["Crop2DSourcePath"] = value; }
        }
        
        /// <summary>
        /// First of eight int coordinates in the Crop2D group, all starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Crop2DX1 {
            get { return ((int)(this["Crop2DX1"])); }
            set { this["Crop2DX1"] = value; }
        }
        
        /// <summary>
        /// "Crop2DX12" is a key of its own, not Crop2DX1 with an index; it is declared before
        /// Crop2DX2 only because "X12" sorts before "X2" as text.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Crop2DX12 {
            get { return ((int)(this["Crop2DX12"])); }
            set { this["Crop2DX12"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0; nothing here keeps it greater than Crop2DX1, so a width computed as
        /// Crop2DX2 - Crop2DX1 is 0 with defaults and can go negative.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Crop2DX2 {
            get { return ((int)(this["Crop2DX2"])); }
            set { this["Crop2DX2"] = value; }
        }
        
        /// <summary>
        /// Companion of Crop2DX12 under a separate key.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Crop2DX22 {
            get { return ((int)(this["Crop2DX22"])); }
            set { this["Crop2DX22"] = value; }
        }
        
        /// <summary>
        /// Int coordinate starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Crop2DY1 {
            get { return ((int)(this["Crop2DY1"])); }
            set { this["Crop2DY1"] = value; }
        }
        
        /// <summary>
        /// Separate key from Crop2DY1; it is declared between Y1 and Y2 by text order.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Crop2DY12 {
            get { return ((int)(this["Crop2DY12"])); }
            set { this["Crop2DY12"] = value; }
        }
        
        /// <summary>
        /// With Crop2DY1 also at its default of 0, the difference Crop2DY2 - Crop2DY1 is 0 until
        /// one of them is set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Crop2DY2 {
            get { return ((int)(this["Crop2DY2"])); }
            set { this["Crop2DY2"] = value; }
        }
        
        /// <summary>
        /// Last of the eight Crop2D coordinates.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Crop2DY22 {
            get { return ((int)(this["Crop2DY22"])); }
            set { this["Crop2DY22"] = value; }
        }
        
        /// <summary>
        /// "Crop2X1" has no D and is a separate key from Crop2DX1, so writing one leaves the other
        /// unchanged.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Crop2X1 {
            get { return ((int)(this["Crop2X1"])); }
            set { this["Crop2X1"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0, in the four-value Crop2 set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Crop2X2 {
            get { return ((int)(this["Crop2X2"])); }
            set { this["Crop2X2"] = value; }
        }
        
        /// <summary>
        /// Third of the Crop2 ints.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Crop2Y1 {
            get { return ((int)(this["Crop2Y1"])); }
            set { this["Crop2Y1"] = value; }
        }
        
        /// <summary>
        /// Last of the four Crop2 ints; all of them start at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Crop2Y2 {
            get { return ((int)(this["Crop2Y2"])); }
            set { this["Crop2Y2"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0, paired by name with CropLambda2.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double CropLambda1 {
            get { return ((double)(this["CropLambda1"])); }
            set { this["CropLambda1"] = value; }
        }
        
        /// <summary>
        /// Both CropLambda values start at 0.0, so they are equal until one is set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double CropLambda2 {
            get { return ((double)(this["CropLambda2"])); }
            set { this["CropLambda2"] = value; }
        }
        
        /// <summary>
        /// Lower-case string key "dark"; the keys dark_cosme and dark_flat are separate settings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string dark {
            get { return ((string)(this["dark"])); }
            set { this["dark"] = value; }
        }
        
        /// <summary>
        /// String setting that starts empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string dark_cosme {
            get { return ((string)(this["dark_cosme"])); }
            set { this["dark_cosme"] = value; }
        }
        
        /// <summary>
        /// Independent of dark and dark_cosme.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string dark_flat {
            get { return ((string)(this["dark_flat"])); }
            set { this["dark_flat"] = value; }
        }
        
        /// <summary>
        /// String key with an empty default, saved as entered.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DataBase {
            get { return ((string)(this["DataBase"])); }
            set { this["DataBase"] = value; }
        }
        
        /// <summary>
        /// First of thirteen strings DispLambda1 to DispLambda13. They hold text, so a numeric
        /// value must be parsed by the caller.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DispLambda1 {
            get { return ((string)(this["DispLambda1"])); }
            set { this["DispLambda1"] = value; }
        }
        
        /// <summary>
        /// Declared right after DispLambda1 because "10" sorts before "2" as text; that order has
        /// no effect on lookup.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DispLambda10 {
            get { return ((string)(this["DispLambda10"])); }
            set { this["DispLambda10"] = value; }
        }
        
        /// <summary>
        /// Eleventh DispLambda string under its own key.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DispLambda11 {
            get { return ((string)(this["DispLambda11"])); }
            set { this["DispLambda11"] = value; }
        }
        
        /// <summary>
        /// Twelfth DispLambda string; it starts empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DispLambda12 {
            get { return ((string)(this["DispLambda12"])); }
            set { this["DispLambda12"] = value; }
        }
        
        /// <summary>
        /// DispLambda13 is the highest index in the series.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DispLambda13 {
            get { return ((string)(this["DispLambda13"])); }
            set { this["DispLambda13"] = value; }
        }
        
        /// <summary>
        /// Second DispLambda string, placed after 13 by text sort.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DispLambda2 {
            get { return ((string)(this["DispLambda2"])); }
            set { this["DispLambda2"] = value; }
        }
        
        /// <summary>
        /// Third DispLambda string.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DispLambda3 {
            get { return ((string)(this["DispLambda3"])); }
            set { this["DispLambda3"] = value; }
        }
        
        /// <summary>
        /// Fourth DispLambda string, independent of the others.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DispLambda4 {
            get { return ((string)(this["DispLambda4"])); }
            set { this["DispLambda4"] = value; }
        }
        
        /// <summary>
        /// Fifth DispLambda string.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DispLambda5 {
            get { return ((string)(this["DispLambda5"])); }
            set { this["DispLambda5"] = value; }
        }
        
        /// <summary>
        /// Sixth DispLambda string.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DispLambda6 {
            get { return ((string)(this["DispLambda6"])); }
            set { this["DispLambda6"] = value; }
        }
        
        /// <summary>
        /// Seventh DispLambda string.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DispLambda7 {
            get { return ((string)(this["DispLambda7"])); }
            set { this["DispLambda7"] = value; }
        }
        
        /// <summary>
        /// Eighth DispLambda string.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DispLambda8 {
            get { return ((string)(this["DispLambda8"])); }
            set { this["DispLambda8"] = value; }
        }
        
        /// <summary>
        /// Ninth DispLambda string, the last one declared; all thirteen start empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DispLambda9 {
            get { return ((string)(this["DispLambda9"])); }
            set { this["DispLambda9"] = value; }
        }
        
        /// <summary>
        /// String key starting empty in the Div2D group.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Div2D1 {
            get { return ((string)(this["Div2D1"])); }
            set { this["Div2D1"] = value; }
        }
        
        /// <summary>
        /// Separate string key from Div2D1.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Div2D2 {
            get { return ((string)(this["Div2D2"])); }
            set { this["Div2D2"] = value; }
        }
        
        /// <summary>
        /// Double in the Div2D group whose default is 1.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double Div2DCoef {
            get { return ((double)(this["Div2DCoef"])); }
            set { this["Div2DCoef"] = value; }
        }
        
        /// <summary>
        /// String key; there is no Div2DNom1 among these settings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Div2DNom2 {
            get { return ((string)(this["Div2DNom2"])); }
            set { this["Div2DNom2"] = value; }
        }
        
        /// <summary>
        /// Last string in the Div2D group, saved on its own.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Div2DResultat {
            get { return ((string)(this["Div2DResultat"])); }
            set { this["Div2DResultat"] = value; }
        }
        
        /// <summary>
        /// String key starting empty in the Echant group.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EchantEntree {
            get { return ((string)(this["EchantEntree"])); }
            set { this["EchantEntree"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EchantFITS {
            get { return ((bool)(this["EchantFITS"])); }
            set { this["EchantFITS"] = value; }
        }
        
        /// <summary>
        /// Separate string key from EchantEntree.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EchantSortie {
            get { return ((string)(this["EchantSortie"])); }
            set { this["EchantSortie"] = value; }
        }
        
        /// <summary>
        /// Double whose default is 1.0, not 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double EchantValeur {
            get { return ((double)(this["EchantValeur"])); }
            set { this["EchantValeur"] = value; }
        }
        
        /// <summary>
        /// Held as a string even though its default text "2000.0" looks numeric. A caller that
        /// parses it should use invariant culture, because a culture with a comma decimal separator
        /// rejects the dot.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2000.0")]
        public string Equinox {
            // With nothing saved, this returns the text "2000.0", not a double.
            get { return ((string)(this["Equinox"])); }
            set { this["Equinox"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0; it begins the ESHEL_ group, which mixes doubles, ints, two bools
        /// and one string.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ESHEL_ALPHA {
            get { return ((double)(this["ESHEL_ALPHA"])); }
            set { this["ESHEL_ALPHA"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false; the two bools in the ESHEL_ group are independent of each other.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ESHEL_AUTO_ORDER {
            get { return ((bool)(this["ESHEL_AUTO_ORDER"])); }
            set { this["ESHEL_AUTO_ORDER"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0; nothing here stops it from staying 0 after use.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ESHEL_BINNING {
            get { return ((int)(this["ESHEL_BINNING"])); }
            set { this["ESHEL_BINNING"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0 in the ESHEL_ group.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ESHEL_BOXSEARCH {
            get { return ((int)(this["ESHEL_BOXSEARCH"])); }
            set { this["ESHEL_BOXSEARCH"] = value; }
        }
        
        /// <summary>
        /// Stored as an int, although its name reads like a flag; it starts at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ESHEL_COSMIC_RAY {
            get { return ((int)(this["ESHEL_COSMIC_RAY"])); }
            set { this["ESHEL_COSMIC_RAY"] = value; }
        }
        
        /// <summary>
        /// The only string in the ESHEL_ group; it starts empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ESHEL_DEF_LAMBDA_FILE {
            get { return ((string)(this["ESHEL_DEF_LAMBDA_FILE"])); }
            set { this["ESHEL_DEF_LAMBDA_FILE"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ESHEL_FOCALE {
            get { return ((double)(this["ESHEL_FOCALE"])); }
            set { this["ESHEL_FOCALE"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0, saved under its own key.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ESHEL_GAIN {
            get { return ((double)(this["ESHEL_GAIN"])); }
            set { this["ESHEL_GAIN"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0, separate from ESHEL_ALPHA.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ESHEL_GAMMA {
            get { return ((double)(this["ESHEL_GAMMA"])); }
            set { this["ESHEL_GAMMA"] = value; }
        }
        
        /// <summary>
        /// First of four doubles ESHEL_LAMBDA0 to ESHEL_LAMBDA3, numbered from 0 rather than 1.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ESHEL_LAMBDA0 {
            get { return ((double)(this["ESHEL_LAMBDA0"])); }
            set { this["ESHEL_LAMBDA0"] = value; }
        }
        
        /// <summary>
        /// Second of the ESHEL_LAMBDA doubles.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ESHEL_LAMBDA1 {
            get { return ((double)(this["ESHEL_LAMBDA1"])); }
            set { this["ESHEL_LAMBDA1"] = value; }
        }
        
        /// <summary>
        /// Third of the ESHEL_LAMBDA doubles.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ESHEL_LAMBDA2 {
            get { return ((double)(this["ESHEL_LAMBDA2"])); }
            set { this["ESHEL_LAMBDA2"] = value; }
        }
        
        /// <summary>
        /// Last ESHEL_LAMBDA double; all four start at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ESHEL_LAMBDA3 {
            get { return ((double)(this["ESHEL_LAMBDA3"])); }
            set { this["ESHEL_LAMBDA3"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0; a caller needing a positive count has to check for 0 itself.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ESHEL_NBITERCALIB {
            get { return ((int)(this["ESHEL_NBITERCALIB"])); }
            set { this["ESHEL_NBITERCALIB"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0, independent of ESHEL_NBITERCALIB.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ESHEL_NBTRAITS {
            get { return ((int)(this["ESHEL_NBTRAITS"])); }
            set { this["ESHEL_NBTRAITS"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ESHEL_NUMERO_ORDRE {
            get { return ((int)(this["ESHEL_NUMERO_ORDRE"])); }
            set { this["ESHEL_NUMERO_ORDRE"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ESHEL_OPT_COEF {
            get { return ((double)(this["ESHEL_OPT_COEF"])); }
            set { this["ESHEL_OPT_COEF"] = value; }
        }
        
        /// <summary>
        /// First of three numbered ints ESHEL_ORDRE1 to ESHEL_ORDRE3.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ESHEL_ORDRE1 {
            get { return ((int)(this["ESHEL_ORDRE1"])); }
            set { this["ESHEL_ORDRE1"] = value; }
        }
        
        /// <summary>
        /// Second numbered ESHEL_ORDRE int.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ESHEL_ORDRE2 {
            get { return ((int)(this["ESHEL_ORDRE2"])); }
            set { this["ESHEL_ORDRE2"] = value; }
        }
        
        /// <summary>
        /// Third numbered ESHEL_ORDRE int; each of the three is saved on its own.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ESHEL_ORDRE3 {
            get { return ((int)(this["ESHEL_ORDRE3"])); }
            set { this["ESHEL_ORDRE3"] = value; }
        }
        
        /// <summary>
        /// Declared before ESHEL_ORDRE_START only by text order; both start at 0, and nothing here
        /// keeps END at or above START.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ESHEL_ORDRE_END {
            get { return ((int)(this["ESHEL_ORDRE_END"])); }
            set { this["ESHEL_ORDRE_END"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0; with ESHEL_ORDRE_END also at 0, the two are equal until set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ESHEL_ORDRE_START {
            get { return ((int)(this["ESHEL_ORDRE_START"])); }
            set { this["ESHEL_ORDRE_START"] = value; }
        }
        
        /// <summary>
        /// "ESHEL_ORDREREF" has no underscore before REF, so it is a different key from any
        /// ESHEL_ORDRE_ name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ESHEL_ORDREREF {
            get { return ((int)(this["ESHEL_ORDREREF"])); }
            set { this["ESHEL_ORDREREF"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ESHEL_PIXEL {
            get { return ((double)(this["ESHEL_PIXEL"])); }
            set { this["ESHEL_PIXEL"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ESHEL_RECOVER {
            get { return ((double)(this["ESHEL_RECOVER"])); }
            set { this["ESHEL_RECOVER"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0, paired by name with ESHEL_REFWAVEX.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ESHEL_REFWAVE {
            get { return ((double)(this["ESHEL_REFWAVE"])); }
            set { this["ESHEL_REFWAVE"] = value; }
        }
        
        /// <summary>
        /// Separate key from ESHEL_REFWAVE; both are doubles that start at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ESHEL_REFWAVEX {
            get { return ((double)(this["ESHEL_REFWAVEX"])); }
            set { this["ESHEL_REFWAVEX"] = value; }
        }
        
        /// <summary>
        /// Int, unlike the two REFWAVE doubles next to it; it starts at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ESHEL_REFY {
            get { return ((int)(this["ESHEL_REFY"])); }
            set { this["ESHEL_REFY"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ESHEL_RESOLUTION {
            get { return ((double)(this["ESHEL_RESOLUTION"])); }
            set { this["ESHEL_RESOLUTION"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ESHEL_RON {
            get { return ((double)(this["ESHEL_RON"])); }
            set { this["ESHEL_RON"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double ESHEL_SEUIL {
            get { return ((double)(this["ESHEL_SEUIL"])); }
            set { this["ESHEL_SEUIL"] = value; }
        }
        
        /// <summary>
        /// Second ESHEL_ bool; it starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ESHEL_SIGMACLIPPING {
            get { return ((bool)(this["ESHEL_SIGMACLIPPING"])); }
            set { this["ESHEL_SIGMACLIPPING"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0, paired by name with ESHEL_TAILLEY.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ESHEL_TAILLEX {
            // Unboxes the stored int; with nothing saved this returns 0.
            get { return ((int)(this["ESHEL_TAILLEX"])); }
            set { this["ESHEL_TAILLEX"] = value; }
        }
        
        /// <summary>
        /// Last setting of the ESHEL_ group; it starts at 0 like ESHEL_TAILLEX.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ESHEL_TAILLEY {
            get { return ((int)(this["ESHEL_TAILLEY"])); }
            set { this["ESHEL_TAILLEY"] = value; }
        }
        
        /// <summary>
        /// First of four ExtractProfil strings, all starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ExtractProfilDark {
            get { return ((string)(this["ExtractProfilDark"])); }
            set { this["ExtractProfilDark"] = value; }
        }
        
        /// <summary>
        /// String key in the ExtractProfil group, saved as entered.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ExtractProfilEntree {
            get { return ((string)(this["ExtractProfilEntree"])); }
            set { this["ExtractProfilEntree"] = value; }
        }
        
        /// <summary>
        /// String key, separate from the global setting named offset.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ExtractProfilOffset {
            get { return ((string)(this["ExtractProfilOffset"])); }
            set { this["ExtractProfilOffset"] = value; }
        }
        
        /// <summary>
        /// Last ExtractProfil string.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ExtractProfilSortie {
            get { return ((string)(this["ExtractProfilSortie"])); }
            set { this["ExtractProfilSortie"] = value; }
        }
        
        /// <summary>
        /// Non-empty default ".fit" with a leading dot, so appending it to a base name such as "a"
        /// gives "a.fit".
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(".fit")]
        public string FITS {
            // Returns ".fit" until another value is assigned or saved.
            get { return ((string)(this["FITS"])); }
            set { this["FITS"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FlagFitsScale {
            get { return ((bool)(this["FlagFitsScale"])); }
            set { this["FlagFitsScale"] = value; }
        }
        
        /// <summary>
        /// Lower-case key "flat"; flat3, dark_flat and offset_flat are separate settings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string flat {
            get { return ((string)(this["flat"])); }
            set { this["flat"] = value; }
        }
        
        /// <summary>
        /// String key independent of flat.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string flat3 {
            get { return ((string)(this["flat3"])); }
            set { this["flat3"] = value; }
        }
        
        /// <summary>
        /// String key starting empty, paired by name with FluxSortie.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FluxEntree {
            get { return ((string)(this["FluxEntree"])); }
            set { this["FluxEntree"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0; the only numeric setting in the Flux group.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double FluxMagnitude {
            get { return ((double)(this["FluxMagnitude"])); }
            set { this["FluxMagnitude"] = value; }
        }
        
        /// <summary>
        /// Separate string key from FluxEntree.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FluxSortie {
            get { return ((string)(this["FluxSortie"])); }
            set { this["FluxSortie"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false, paired by name with two int bounds.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool GainColonne {
            get { return ((bool)(this["GainColonne"])); }
            set { this["GainColonne"] = value; }
        }
        
        /// <summary>
        /// Declared before GainColonneYmin only by text order; both start at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int GainColonneYmax {
            get { return ((int)(this["GainColonneYmax"])); }
            set { this["GainColonneYmax"] = value; }
        }
        
        /// <summary>
        /// With both bounds at their defaults, Ymin equals Ymax; nothing here keeps Ymin at or
        /// below Ymax.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int GainColonneYmin {
            get { return ((int)(this["GainColonneYmin"])); }
            set { this["GainColonneYmin"] = value; }
        }
        
        /// <summary>
        /// First of five gen_ strings; each has an int with the same suffix among the nb_ settings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string gen_dark {
            get { return ((string)(this["gen_dark"])); }
            set { this["gen_dark"] = value; }
        }
        
        /// <summary>
        /// String key; it and nb_flat are linked only by name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string gen_flat {
            get { return ((string)(this["gen_flat"])); }
            set { this["gen_flat"] = value; }
        }
        
        /// <summary>
        /// String key; it and nb_flat3 are linked only by name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string gen_flat3 {
            get { return ((string)(this["gen_flat3"])); }
            set { this["gen_flat3"] = value; }
        }
        
        /// <summary>
        /// String key, named like nb_moyenne2 and out_moyenne2.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string gen_moyenne2 {
            get { return ((string)(this["gen_moyenne2"])); }
            set { this["gen_moyenne2"] = value; }
        }
        
        /// <summary>
        /// String key, named like nb_offset; it is separate from the setting named offset.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string gen_offset {
            get { return ((string)(this["gen_offset"])); }
            set { this["gen_offset"] = value; }
        }
        
        /// <summary>
        /// String key, linked by name to NbPermut and OutPermut.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string GenPermut {
            get { return ((string)(this["GenPermut"])); }
            set { this["GenPermut"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0 in the H2O_ group.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double H2O_FWHM {
            get { return ((double)(this["H2O_FWHM"])); }
            set { this["H2O_FWHM"] = value; }
        }
        
        /// <summary>
        /// The one H2O_ setting whose default is 1.0; the other two start at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double H2O_INTENSITY {
            get { return ((double)(this["H2O_INTENSITY"])); }
            set { this["H2O_INTENSITY"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double H2O_STEP {
            get { return ((double)(this["H2O_STEP"])); }
            set { this["H2O_STEP"] = value; }
        }
        
        /// <summary>
        /// First of nine Helio strings, all starting empty and saved as text.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HelioAnnee {
            get { return ((string)(this["HelioAnnee"])); }
            set { this["HelioAnnee"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HelioDeg {
            get { return ((string)(this["HelioDeg"])); }
            set { this["HelioDeg"] = value; }
        }
        
        /// <summary>
        /// String key; nothing checks that its text is numeric.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HelioHeure {
            get { return ((string)(this["HelioHeure"])); }
            set { this["HelioHeure"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HelioJour {
            get { return ((string)(this["HelioJour"])); }
            set { this["HelioJour"] = value; }
        }
        
        /// <summary>
        /// "HelioMin" and "HelioMinute" are two separate keys, so writing one does not update the
        /// other.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HelioMin {
            get { return ((string)(this["HelioMin"])); }
            set { this["HelioMin"] = value; }
        }
        
        /// <summary>
        /// Separate setting from HelioMin, with its own saved text.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HelioMinute {
            get { return ((string)(this["HelioMinute"])); }
            set { this["HelioMinute"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HelioMois {
            get { return ((string)(this["HelioMois"])); }
            set { this["HelioMois"] = value; }
        }
        
        /// <summary>
        /// "HelioSec" and "HelioSeconde" are likewise two keys with independent values.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HelioSec {
            get { return ((string)(this["HelioSec"])); }
            set { this["HelioSec"] = value; }
        }
        
        /// <summary>
        /// Last Helio string; all nine are user-scoped.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HelioSeconde {
            get { return ((string)(this["HelioSeconde"])); }
            set { this["HelioSeconde"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool InterpolMode {
            get { return ((bool)(this["InterpolMode"])); }
            set { this["InterpolMode"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0, paired by name with Periode_Phase, whose default is 1.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double JD0_Phase {
            get { return ((double)(this["JD0_Phase"])); }
            set { this["JD0_Phase"] = value; }
        }
        
        /// <summary>
        /// Non-empty default "FR"; a saved value replaces it for that user.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FR")]
        public string LANGUE {
            // Returns the two-letter default text until another value is assigned.
            get { return ((string)(this["LANGUE"])); }
            set { this["LANGUE"] = value; }
        }
        
        /// <summary>
        /// First of the LISA_ settings, a group that mixes strings, doubles, ints and one bool.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LISA_Auto_Nom {
            get { return ((string)(this["LISA_Auto_Nom"])); }
            set { this["LISA_Auto_Nom"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LISA_Auto_Objet {
            get { return ((string)(this["LISA_Auto_Objet"])); }
            set { this["LISA_Auto_Objet"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double LISA_Lissage {
            get { return ((double)(this["LISA_Lissage"])); }
            set { this["LISA_Lissage"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LISA_NomEtalon {
            get { return ((string)(this["LISA_NomEtalon"])); }
            set { this["LISA_NomEtalon"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LISA_NomEtoile {
            get { return ((string)(this["LISA_NomEtoile"])); }
            set { this["LISA_NomEtoile"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0, paired by name with LISA_PosY.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LISA_PosX {
            get { return ((int)(this["LISA_PosX"])); }
            set { this["LISA_PosX"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LISA_PosY {
            get { return ((int)(this["LISA_PosY"])); }
            set { this["LISA_PosY"] = value; }
        }
        
        /// <summary>
        /// String key that starts empty and is saved as assigned.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LISA_Reponse {
            get { return ((string)(this["LISA_Reponse"])); }
            set { this["LISA_Reponse"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double LISA_RV {
            get { return ((double)(this["LISA_RV"])); }
            set { this["LISA_RV"] = value; }
        }
        
        /// <summary>
        /// The only bool in the LISA_ group; it starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LISA_UV {
            get { return ((bool)(this["LISA_UV"])); }
            set { this["LISA_UV"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LoadName {
            get { return ((string)(this["LoadName"])); }
            set { this["LoadName"] = value; }
        }
        
        /// <summary>
        /// Separate string key from LoadName.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LoadProfil {
            get { return ((string)(this["LoadProfil"])); }
            set { this["LoadProfil"] = value; }
        }
        
        /// <summary>
        /// First of three Math2 strings, all starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Math2Division {
            get { return ((string)(this["Math2Division"])); }
            set { this["Math2Division"] = value; }
        }
        
        /// <summary>
        /// Separate string key in the Math2 group.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Math2Somme {
            get { return ((string)(this["Math2Somme"])); }
            set { this["Math2Somme"] = value; }
        }
        
        /// <summary>
        /// Last Math2 string.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Math2Soustraction {
            get { return ((string)(this["Math2Soustraction"])); }
            set { this["Math2Soustraction"] = value; }
        }
        
        /// <summary>
        /// String key in the Maxim group.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MaximIn {
            get { return ((string)(this["MaximIn"])); }
            set { this["MaximIn"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int MaximNb {
            get { return ((int)(this["MaximNb"])); }
            set { this["MaximNb"] = value; }
        }
        
        /// <summary>
        /// Separate string key from MaximIn.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MaximOut {
            get { return ((string)(this["MaximOut"])); }
            set { this["MaximOut"] = value; }
        }
        
        /// <summary>
        /// String key in the Miroir group.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MiroirEntree {
            get { return ((string)(this["MiroirEntree"])); }
            set { this["MiroirEntree"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MiroirLambda {
            get { return ((double)(this["MiroirLambda"])); }
            set { this["MiroirLambda"] = value; }
        }
        
        /// <summary>
        /// Separate string key from MiroirEntree.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MiroirSortie {
            get { return ((string)(this["MiroirSortie"])); }
            set { this["MiroirSortie"] = value; }
        }
        
        /// <summary>
        /// String key in the Mult group.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MultIn {
            get { return ((string)(this["MultIn"])); }
            set { this["MultIn"] = value; }
        }
        
        /// <summary>
        /// Separate string key from MultIn.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MultOut {
            get { return ((string)(this["MultOut"])); }
            set { this["MultOut"] = value; }
        }
        
        /// <summary>
        /// Double whose default is 1.0, not 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double MultValue {
            get { return ((double)(this["MultValue"])); }
            set { this["MultValue"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string NameSimbad {
            get { return ((string)(this["NameSimbad"])); }
            set { this["NameSimbad"] = value; }
        }
        
        /// <summary>
        /// First of five nb_ ints, all starting at 0 and named to match the gen_ strings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int nb_dark {
            get { return ((int)(this["nb_dark"])); }
            set { this["nb_dark"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int nb_flat {
            get { return ((int)(this["nb_flat"])); }
            set { this["nb_flat"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int nb_flat3 {
            get { return ((int)(this["nb_flat3"])); }
            set { this["nb_flat3"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int nb_moyenne2 {
            get { return ((int)(this["nb_moyenne2"])); }
            set { this["nb_moyenne2"] = value; }
        }
        
        /// <summary>
        /// Last nb_ int; NbPermut, declared next, uses a different naming style.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int nb_offset {
            get { return ((int)(this["nb_offset"])); }
            set { this["nb_offset"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0, named like GenPermut and OutPermut.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int NbPermut {
            get { return ((int)(this["NbPermut"])); }
            set { this["NbPermut"] = value; }
        }
        
        /// <summary>
        /// String key starting empty, paired by name with NomFits32.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string NomFits16 {
            get { return ((string)(this["NomFits16"])); }
            set { this["NomFits16"] = value; }
        }
        
        /// <summary>
        /// Separate string key from NomFits16.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string NomFits32 {
            get { return ((string)(this["NomFits32"])); }
            set { this["NomFits32"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string NomMathMult {
            get { return ((string)(this["NomMathMult"])); }
            set { this["NomMathMult"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string NomPhaseIn {
            get { return ((string)(this["NomPhaseIn"])); }
            set { this["NomPhaseIn"] = value; }
        }
        
        /// <summary>
        /// Separate string key from NomPhaseIn.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string NomPhaseOut {
            get { return ((string)(this["NomPhaseOut"])); }
            set { this["NomPhaseOut"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0, paired by name with Norme2.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Norme1 {
            get { return ((double)(this["Norme1"])); }
            set { this["Norme1"] = value; }
        }
        
        /// <summary>
        /// Both Norme values start at 0.0, so they are equal until set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Norme2 {
            get { return ((double)(this["Norme2"])); }
            set { this["Norme2"] = value; }
        }
        
        /// <summary>
        /// Lower-case key "offset"; it is separate from gen_offset, offset_dark, offset_flat and
        /// the Offset2D settings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string offset {
            get { return ((string)(this["offset"])); }
            set { this["offset"] = value; }
        }
        
        /// <summary>
        /// Stored as an int, so an assigned fraction has to be cast first and is truncated.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Offset2DConstante {
            get { return ((int)(this["Offset2DConstante"])); }
            set { this["Offset2DConstante"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Offset2DNom1 {
            get { return ((string)(this["Offset2DNom1"])); }
            set { this["Offset2DNom1"] = value; }
        }
        
        /// <summary>
        /// Separate string key from Offset2DNom1.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Offset2DNom2 {
            get { return ((string)(this["Offset2DNom2"])); }
            set { this["Offset2DNom2"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string offset_dark {
            get { return ((string)(this["offset_dark"])); }
            set { this["offset_dark"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string offset_flat {
            get { return ((string)(this["offset_flat"])); }
            set { this["offset_flat"] = value; }
        }
        
        /// <summary>
        /// String key linked by name to gen_moyenne2 and nb_moyenne2.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string out_moyenne2 {
            get { return ((string)(this["out_moyenne2"])); }
            set { this["out_moyenne2"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OutPermut {
            get { return ((string)(this["OutPermut"])); }
            set { this["OutPermut"] = value; }
        }
        
        /// <summary>
        /// Double whose default is 1.0, while JD0_Phase starts at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double Periode_Phase {
            get { return ((double)(this["Periode_Phase"])); }
            set { this["Periode_Phase"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0, paired by name with PlotTailleY2.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PlotTailleX2 {
            get { return ((int)(this["PlotTailleX2"])); }
            set { this["PlotTailleX2"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PlotTailleY2 {
            get { return ((int)(this["PlotTailleY2"])); }
            set { this["PlotTailleY2"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RainbowFlag {
            get { return ((bool)(this["RainbowFlag"])); }
            set { this["RainbowFlag"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double RainbowLambda1 {
            get { return ((double)(this["RainbowLambda1"])); }
            set { this["RainbowLambda1"] = value; }
        }
        
        /// <summary>
        /// Both Rainbow doubles start at 0.0, so they are equal until set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double RainbowLambda2 {
            get { return ((double)(this["RainbowLambda2"])); }
            set { this["RainbowLambda2"] = value; }
        }
        
        /// <summary>
        /// Default text "65535", the largest default of any int here; with RangeMin at 0, the
        /// default span RangeMax - RangeMin is 65535.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("65535")]
        public int RangeMax {
            // Unboxes the stored int; nothing here keeps it above RangeMin.
            get { return ((int)(this["RangeMax"])); }
            set { this["RangeMax"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RangeMin {
            get { return ((int)(this["RangeMin"])); }
            set { this["RangeMin"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0, declared before RatioMin only by text order.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double RatioMax {
            get { return ((double)(this["RatioMax"])); }
            set { this["RatioMax"] = value; }
        }
        
        /// <summary>
        /// Both Ratio bounds start at 0.0, so RatioMax - RatioMin is 0 until one of them is set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double RatioMin {
            get { return ((double)(this["RatioMin"])); }
            set { this["RatioMin"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RatioNom {
            get { return ((string)(this["RatioNom"])); }
            set { this["RatioNom"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double RatioShift {
            get { return ((double)(this["RatioShift"])); }
            set { this["RatioShift"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RawOut {
            get { return ((string)(this["RawOut"])); }
            set { this["RawOut"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RenameDrop {
            get { return ((string)(this["RenameDrop"])); }
            set { this["RenameDrop"] = value; }
        }
        
        /// <summary>
        /// String key starting empty, paired by name with RenameSpectrumOut.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RenameSpectrumIn {
            get { return ((string)(this["RenameSpectrumIn"])); }
            set { this["RenameSpectrumIn"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RenameSpectrumNb {
            get { return ((int)(this["RenameSpectrumNb"])); }
            set { this["RenameSpectrumNb"] = value; }
        }
        
        /// <summary>
        /// Separate string key from RenameSpectrumIn.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RenameSpectrumOut {
            get { return ((string)(this["RenameSpectrumOut"])); }
            set { this["RenameSpectrumOut"] = value; }
        }
        
        /// <summary>
        /// String key starting empty in the RV group.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RVIn {
            get { return ((string)(this["RVIn"])); }
            set { this["RVIn"] = value; }
        }
        
        /// <summary>
        /// Double whose default is 1.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double RVIncrement {
            get { return ((double)(this["RVIncrement"])); }
            set { this["RVIncrement"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RVInversion {
            get { return ((bool)(this["RVInversion"])); }
            set { this["RVInversion"] = value; }
        }
        
        /// <summary>
        /// Its default text "6562.81" is the only double default with a fractional part; it is
        /// parsed with invariant culture, so it reads as 6562.81 even where the decimal separator
        /// is a comma.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("6562.81")]
        public double RVLambda {
            // Returns 6562.81 until another value is assigned or saved.
            get { return ((double)(this["RVLambda"])); }
            set { this["RVLambda"] = value; }
        }
        
        /// <summary>
        /// Separate string key from RVIn.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RVOut {
            get { return ((string)(this["RVOut"])); }
            set { this["RVOut"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ScanNoise {
            get { return ((bool)(this["ScanNoise"])); }
            set { this["ScanNoise"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ScanX {
            get { return ((int)(this["ScanX"])); }
            set { this["ScanX"] = value; }
        }
        
        /// <summary>
        /// String key starting empty; it begins the SER settings, which run to SERZone.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SERDistorEntree {
            get { return ((string)(this["SERDistorEntree"])); }
            set { this["SERDistorEntree"] = value; }
        }
        
        /// <summary>
        /// First of four SERDistor ints, all starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SERDistorX1 {
            get { return ((int)(this["SERDistorX1"])); }
            set { this["SERDistorX1"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0; nothing here keeps it above SERDistorX1.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SERDistorX2 {
            get { return ((int)(this["SERDistorX2"])); }
            set { this["SERDistorX2"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SERDistorY1 {
            get { return ((int)(this["SERDistorY1"])); }
            set { this["SERDistorY1"] = value; }
        }
        
        /// <summary>
        /// Last SERDistor int.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SERDistorY2 {
            get { return ((int)(this["SERDistorY2"])); }
            set { this["SERDistorY2"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0; with SERStart also 0, the two are equal until set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SEREnd {
            get { return ((int)(this["SEREnd"])); }
            set { this["SEREnd"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SEREntree {
            get { return ((string)(this["SEREntree"])); }
            set { this["SEREntree"] = value; }
        }
        
        /// <summary>
        /// Separate string key from SEREntree.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SEREntree2 {
            get { return ((string)(this["SEREntree2"])); }
            set { this["SEREntree2"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SERFlagFlip {
            get { return ((bool)(this["SERFlagFlip"])); }
            set { this["SERFlagFlip"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SERFrameIn {
            get { return ((string)(this["SERFrameIn"])); }
            set { this["SERFrameIn"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SERFrameN {
            get { return ((int)(this["SERFrameN"])); }
            set { this["SERFrameN"] = value; }
        }
        
        /// <summary>
        /// Separate string key from SERFrameIn.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SERFrameOut {
            get { return ((string)(this["SERFrameOut"])); }
            set { this["SERFrameOut"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SERGeoIn {
            get { return ((string)(this["SERGeoIn"])); }
            set { this["SERGeoIn"] = value; }
        }
        
        /// <summary>
        /// Separate string key from SERGeoIn.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SERGeoOut {
            get { return ((string)(this["SERGeoOut"])); }
            set { this["SERGeoOut"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0, separate from SlantAngle.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double SERGeoSlant {
            get { return ((double)(this["SERGeoSlant"])); }
            set { this["SERGeoSlant"] = value; }
        }
        
        /// <summary>
        /// Double whose default is 1.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double SERGeoX {
            get { return ((double)(this["SERGeoX"])); }
            set { this["SERGeoX"] = value; }
        }
        
        /// <summary>
        /// Also defaults to 1.0; SERGeoX and SERGeoY are set independently.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double SERGeoY {
            get { return ((double)(this["SERGeoY"])); }
            set { this["SERGeoY"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SERQuickDX {
            get { return ((int)(this["SERQuickDX"])); }
            set { this["SERQuickDX"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SERQuickEntree {
            get { return ((string)(this["SERQuickEntree"])); }
            set { this["SERQuickEntree"] = value; }
        }
        
        /// <summary>
        /// Separate string key from SERQuickEntree.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SERQuickSortie {
            get { return ((string)(this["SERQuickSortie"])); }
            set { this["SERQuickSortie"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SERSortie {
            get { return ((string)(this["SERSortie"])); }
            set { this["SERSortie"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SERStart {
            get { return ((int)(this["SERStart"])); }
            set { this["SERStart"] = value; }
        }
        
        /// <summary>
        /// SERStep is the only SER int whose default is 1; every other SER int starts at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int SERStep {
            get { return ((int)(this["SERStep"])); }
            set { this["SERStep"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SERWindow {
            get { return ((bool)(this["SERWindow"])); }
            set { this["SERWindow"] = value; }
        }
        
        /// <summary>
        /// First of four SERX and SERY ints, all starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SERX1 {
            get { return ((int)(this["SERX1"])); }
            set { this["SERX1"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0; with SERX1 also 0, the difference SERX2 - SERX1 is 0 until set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SERX2 {
            get { return ((int)(this["SERX2"])); }
            set { this["SERX2"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SERY1 {
            get { return ((int)(this["SERY1"])); }
            set { this["SERY1"] = value; }
        }
        
        /// <summary>
        /// Last SERY int.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SERY2 {
            get { return ((int)(this["SERY2"])); }
            set { this["SERY2"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false; it is independent of SERWindow.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SERZone {
            get { return ((bool)(this["SERZone"])); }
            set { this["SERZone"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0, separate from the double thresholds SeuilBas and SeuilHaut.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int seuil_cosme {
            get { return ((int)(this["seuil_cosme"])); }
            set { this["seuil_cosme"] = value; }
        }
        
        /// <summary>
        /// Its default text "True" makes SeuilAuto the only bool here whose first read returns
        /// true.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SeuilAuto {
            // Returns true until false is assigned or saved.
            get { return ((bool)(this["SeuilAuto"])); }
            set { this["SeuilAuto"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double SeuilBas {
            get { return ((double)(this["SeuilBas"])); }
            set { this["SeuilBas"] = value; }
        }
        
        /// <summary>
        /// Both Seuil bounds start at 0.0, so they are equal until set; nothing here keeps
        /// SeuilHaut above SeuilBas.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double SeuilHaut {
            get { return ((double)(this["SeuilHaut"])); }
            set { this["SeuilHaut"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string shift_in {
            get { return ((string)(this["shift_in"])); }
            set { this["shift_in"] = value; }
        }
        
        /// <summary>
        /// Separate string key from shift_in.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string shift_out {
            get { return ((string)(this["shift_out"])); }
            set { this["shift_out"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double shift_vitesse {
            get { return ((double)(this["shift_vitesse"])); }
            set { this["shift_vitesse"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShiftMode {
            get { return ((bool)(this["ShiftMode"])); }
            set { this["ShiftMode"] = value; }
        }
        
        /// <summary>
        /// Has a non-empty default holding a fixed address; a saved user value replaces it for that
        /// user, and Reset brings the default address back.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://simbad.u-strasbg.fr/simbad/sim-script")]
        public string SimbadUrl {
            get { return ((string)(this["SimbadUrl"])); }
            set { this["SimbadUrl"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false, independent of BinReticule.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SkyReticule {
            get { return ((bool)(this["SkyReticule"])); }
            set { this["SkyReticule"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double SlantAngle {
            get { return ((double)(this["SlantAngle"])); }
            set { this["SlantAngle"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SmileIn {
            get { return ((string)(this["SmileIn"])); }
            set { this["SmileIn"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SmileNumber {
            get { return ((int)(this["SmileNumber"])); }
            set { this["SmileNumber"] = value; }
        }
        
        /// <summary>
        /// Separate string key from SmileIn.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SmileOut {
            get { return ((string)(this["SmileOut"])); }
            set { this["SmileOut"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double SmileRadius {
            get { return ((double)(this["SmileRadius"])); }
            set { this["SmileRadius"] = value; }
        }
        
        /// <summary>
        /// Double starting at 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double SmileY {
            get { return ((double)(this["SmileY"])); }
            set { this["SmileY"] = value; }
        }
        
        /// <summary>
        /// String key starting empty, paired by name with Somme2.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Somme1 {
            get { return ((string)(this["Somme1"])); }
            set { this["Somme1"] = value; }
        }
        
        /// <summary>
        /// Separate string key from Somme1.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Somme2 {
            get { return ((string)(this["Somme2"])); }
            set { this["Somme2"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Somme2D1 {
            get { return ((string)(this["Somme2D1"])); }
            set { this["Somme2D1"] = value; }
        }
        
        /// <summary>
        /// Separate string key from Somme2D1.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Somme2D2 {
            get { return ((string)(this["Somme2D2"])); }
            set { this["Somme2D2"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Somme2DNom1 {
            get { return ((string)(this["Somme2DNom1"])); }
            set { this["Somme2DNom1"] = value; }
        }
        
        /// <summary>
        /// Separate string key from Somme2DNom1.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Somme2DNom2 {
            get { return ((string)(this["Somme2DNom2"])); }
            set { this["Somme2DNom2"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Somme2DNombre {
            get { return ((int)(this["Somme2DNombre"])); }
            set { this["Somme2DNombre"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Somme2DOut {
            get { return ((string)(this["Somme2DOut"])); }
            set { this["Somme2DOut"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Somme2DRejection {
            get { return ((bool)(this["Somme2DRejection"])); }
            set { this["Somme2DRejection"] = value; }
        }
        
        /// <summary>
        /// Stored as an int, while Subsky2DSeuil further down is a string, so the two thresholds
        /// are read and parsed differently.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Somme2DSeuil {
            get { return ((int)(this["Somme2DSeuil"])); }
            set { this["Somme2DSeuil"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SommeOut {
            get { return ((string)(this["SommeOut"])); }
            set { this["SommeOut"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SommeSpectreNom {
            // Returns the stored text as is.
            get { return ((string)(this["SommeSpectreNom"])); }
            set { this["SommeSpectreNom"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SommeSpectreNombre {
            get { return ((int)(this["SommeSpectreNombre"])); }
            set { this["SommeSpectreNombre"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SommeSpectreSortie {
            get { return ((string)(this["SommeSpectreSortie"])); }
            set { this["SommeSpectreSortie"] = value; }
        }
        
        /// <summary>
        /// Soust2DNom1 and Soust2DNom1_2 are different keys; the _2 suffix forms a second set
        /// running parallel to the first.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Soust2DNom1 {
            get { return ((string)(this["Soust2DNom1"])); }
            set { this["Soust2DNom1"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Soust2DNom1_2 {
            get { return ((string)(this["Soust2DNom1_2"])); }
            set { this["Soust2DNom1_2"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Soust2DNom2 {
            get { return ((string)(this["Soust2DNom2"])); }
            set { this["Soust2DNom2"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Soust2DNom2_2 {
            get { return ((string)(this["Soust2DNom2_2"])); }
            set { this["Soust2DNom2_2"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Soust2DNom3 {
            get { return ((string)(this["Soust2DNom3"])); }
            set { this["Soust2DNom3"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Soust2DNom3_2 {
            get { return ((string)(this["Soust2DNom3_2"])); }
            set { this["Soust2DNom3_2"] = value; }
        }
        
        /// <summary>
        /// Only the first set has a fourth name; there is no Soust2DNom4_2.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Soust2DNom4 {
            get { return ((string)(this["Soust2DNom4"])); }
            set { this["Soust2DNom4"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Soust2DNombre {
            get { return ((int)(this["Soust2DNombre"])); }
            set { this["Soust2DNombre"] = value; }
        }
        
        /// <summary>
        /// Second-set counterpart of Soust2DNombre, with its own key and default 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Soust2DNombre_2 {
            get { return ((int)(this["Soust2DNombre_2"])); }
            set { this["Soust2DNombre_2"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SoustSpectreNom1 {
            get { return ((string)(this["SoustSpectreNom1"])); }
            set { this["SoustSpectreNom1"] = value; }
        }
        
        /// <summary>
        /// Separate string key from SoustSpectreNom1.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SoustSpectreNom2 {
            get { return ((string)(this["SoustSpectreNom2"])); }
            set { this["SoustSpectreNom2"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SoustSpectreNombre {
            get { return ((int)(this["SoustSpectreNombre"])); }
            set { this["SoustSpectreNombre"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SoustSpectreSortie {
            get { return ((string)(this["SoustSpectreSortie"])); }
            set { this["SoustSpectreSortie"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Subsky2DNom1 {
            get { return ((string)(this["Subsky2DNom1"])); }
            set { this["Subsky2DNom1"] = value; }
        }
        
        /// <summary>
        /// Separate string key from Subsky2DNom1.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Subsky2DNom2 {
            get { return ((string)(this["Subsky2DNom2"])); }
            set { this["Subsky2DNom2"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Subsky2DOrdre {
            get { return ((int)(this["Subsky2DOrdre"])); }
            set { this["Subsky2DOrdre"] = value; }
        }
        
        /// <summary>
        /// Held as text, so a caller needing a number must parse it and handle a failed parse.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Subsky2DSeuil {
            get { return ((string)(this["Subsky2DSeuil"])); }
            set { this["Subsky2DSeuil"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Trans2DNom1 {
            get { return ((string)(this["Trans2DNom1"])); }
            set { this["Trans2DNom1"] = value; }
        }
        
        /// <summary>
        /// Separate string key from Trans2DNom1.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Trans2DNom2 {
            get { return ((string)(this["Trans2DNom2"])); }
            set { this["Trans2DNom2"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Trans2DNombre {
            get { return ((int)(this["Trans2DNombre"])); }
            set { this["Trans2DNombre"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false; nothing here makes it exclusive with Trans2DUneEtoile, so both
        /// can be true at once.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Trans2DTroisEtoiles {
            get { return ((bool)(this["Trans2DTroisEtoiles"])); }
            set { this["Trans2DTroisEtoiles"] = value; }
        }
        
        /// <summary>
        /// Bool that starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Trans2DUneEtoile {
            get { return ((bool)(this["Trans2DUneEtoile"])); }
            set { this["Trans2DUneEtoile"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Trans2DW {
            get { return ((int)(this["Trans2DW"])); }
            set { this["Trans2DW"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0; the unnumbered Trans2DX sits alongside Trans2DX2 and Trans2DX3.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Trans2DX {
            get { return ((int)(this["Trans2DX"])); }
            set { this["Trans2DX"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Trans2DX2 {
            get { return ((int)(this["Trans2DX2"])); }
            set { this["Trans2DX2"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Trans2DX3 {
            get { return ((int)(this["Trans2DX3"])); }
            set { this["Trans2DX3"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Trans2DY {
            get { return ((int)(this["Trans2DY"])); }
            set { this["Trans2DY"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Trans2DY2 {
            get { return ((int)(this["Trans2DY2"])); }
            set { this["Trans2DY2"] = value; }
        }
        
        /// <summary>
        /// Last of the Trans2D coordinates; all six start at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Trans2DY3 {
            get { return ((int)(this["Trans2DY3"])); }
            set { this["Trans2DY3"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TransIn {
            get { return ((string)(this["TransIn"])); }
            set { this["TransIn"] = value; }
        }
        
        /// <summary>
        /// Separate string key from TransIn.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TransOut {
            get { return ((string)(this["TransOut"])); }
            set { this["TransOut"] = value; }
        }
        
        /// <summary>
        /// String key starting empty.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TransRef {
            get { return ((string)(this["TransRef"])); }
            set { this["TransRef"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int TransX1 {
            get { return ((int)(this["TransX1"])); }
            set { this["TransX1"] = value; }
        }
        
        /// <summary>
        /// Int starting at 0; with TransX1 also 0, the two are equal until set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int TransX2 {
            get { return ((int)(this["TransX2"])); }
            set { this["TransX2"] = value; }
        }
        
        /// <summary>
        /// The last setting declared, a string that starts empty; like every other setting, it is
        /// written to disk only when Save runs.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string working_path {
            get { return ((string)(this["working_path"])); }
            set { this["working_path"] = value; }
        }
    }
}
