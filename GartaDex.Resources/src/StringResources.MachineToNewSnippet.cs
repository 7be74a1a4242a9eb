/*
 * Exposes localized text as read-only static string properties, one per resource entry, each
 * resolved on demand through the class's ResourceManager member. Every getter passes a key
 * identical to its own property name, together with the class's resourceCulture member. The text
 * returned therefore depends on whichever culture that member holds at the moment of the read. No
 * getter caches, checks or alters its result; each read repeats the lookup and hands back what
 * GetString returns, including whatever comes back for a key the resource data lacks.
 */
namespace GartaDex.Resources {
    public partial class StringResources {

        /// <summary>
        /// With no setter, callers can only read this value, so the text itself is changed in the
        /// resource data under the key MachineUserTooltipMessage, not here. Renaming the property
        /// alone leaves the lookup working, because the key is a separate string literal. Renaming
        /// the literal points the getter at a different entry.
        /// </summary>
        public static string MachineUserTooltipMessage {
            // The getter repeats the lookup on every access instead of keeping the first result.
            // If resourceCulture changes between two reads of this property, the second read can
            // return text in the new culture while the first returned the old one.
            get {
                // The key must match the resource entry's name exactly, character for character,
                // and the culture argument selects which localized variant of that entry comes
                // back. No null check or default text is applied, so callers receive precisely
                // what GetString yields and must cope with an absent entry themselves.
                return ResourceManager.GetString("MachineUserTooltipMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// Same shape as the previous property: the key literal MadagascarCaption equals the
        /// property name. Keeping the two identical is the convention every getter in this class
        /// follows, so a search for either finds both.
        /// </summary>
        public static string MadagascarCaption {
            get {
                return ResourceManager.GetString("MadagascarCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// A property's place in the class has no effect on its result. Each getter resolves only
        /// its own key, so inserting, removing or reordering properties changes no other property's
        /// text.
        /// </summary>
        public static string MainAccountCaption {
            get {
                return ResourceManager.GetString("MainAccountCaption", resourceCulture);
            }
        }
        
        public static string MalawiCaption {
            get {
                return ResourceManager.GetString("MalawiCaption", resourceCulture);
            }
        }
        
        public static string MalaysiaCaption {
            get {
                return ResourceManager.GetString("MalaysiaCaption", resourceCulture);
            }
        }
        
        public static string MaldivesCaption {
            get {
                return ResourceManager.GetString("MaldivesCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Names ending in Message and names ending in Caption use the same lookup. The suffix is
        /// just part of the key string, and nothing here treats the two kinds differently.
        /// </summary>
        public static string MalformedRecipientMessage {
            get {
                // Whatever placeholders the stored text may hold are returned unformatted. Any
                // substitution of values happens after this getter returns, so the text's layout
                // is decided entirely by the resource data for the current culture.
                return ResourceManager.GetString("MalformedRecipientMessage", resourceCulture);
            }
        }
        
        public static string MaliCaption {
            get {
                return ResourceManager.GetString("MaliCaption", resourceCulture);
            }
        }
        
        public static string MaltaCaption {
            get {
                return ResourceManager.GetString("MaltaCaption", resourceCulture);
            }
        }
        
        public static string ManageUsersCaption {
            get {
                return ResourceManager.GetString("ManageUsersCaption", resourceCulture);
            }
        }
        
        public static string ManualCaption {
            get {
                return ResourceManager.GetString("ManualCaption", resourceCulture);
            }
        }
        
        public static string MarshallIslandsCaption {
            get {
                return ResourceManager.GetString("MarshallIslandsCaption", resourceCulture);
            }
        }
        
        public static string MartiniqueCaption {
            get {
                return ResourceManager.GetString("MartiniqueCaption", resourceCulture);
            }
        }
        
        public static string MauritaniaCaption {
            get {
                return ResourceManager.GetString("MauritaniaCaption", resourceCulture);
            }
        }
        
        public static string MauritiusCaption {
            get {
                return ResourceManager.GetString("MauritiusCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every property here, this one only reads text. Returning it triggers no check on
        /// function arguments or anything else; any such check runs wherever the caller decides to
        /// show this string.
        /// </summary>
        public static string MaxFunctionArgsExceededMessage {
            get {
                return ResourceManager.GetString("MaxFunctionArgsExceededMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key is MaximumFilterCountReachedMessage, spelled in full. A key differing only in
        /// letter case names a different string as far as this literal is concerned, so the
        /// spelling here and in the resource data must agree.
        /// </summary>
        public static string MaximumFilterCountReachedMessage {
            get {
                return ResourceManager.GetString("MaximumFilterCountReachedMessage", resourceCulture);
            }
        }
        
        public static string MaxMessageSizePropertyCaption {
            get {
                return ResourceManager.GetString("MaxMessageSizePropertyCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// The digits are part of the key, so MaxNameLength230Message and the entry below it are
        /// two independent entries. A caller chooses between them by property name, and nothing in
        /// this getter ties the digits to any length check.
        /// </summary>
        public static string MaxNameLength230Message {
            get {
                return ResourceManager.GetString("MaxNameLength230Message", resourceCulture);
            }
        }
        
        /// <summary>
        /// Resolves the key MaxNameLength256Message on its own, separately from the 230 variant
        /// above. Editing the text of one leaves the other unchanged.
        /// </summary>
        public static string MaxNameLength256Message {
            get {
                return ResourceManager.GetString("MaxNameLength256Message", resourceCulture);
            }
        }
        
        /// <summary>
        /// Property names ending in PropertyCaption follow the same pattern. The whole name,
        /// including PropertyCaption, forms the key, so the shorter name without that ending would
        /// look up a different entry.
        /// </summary>
        public static string MaxRequestDurationPropertyCaption {
            get {
                return ResourceManager.GetString("MaxRequestDurationPropertyCaption", resourceCulture);
            }
        }
        
        public static string MayotteCaption {
            get {
                return ResourceManager.GetString("MayotteCaption", resourceCulture);
            }
        }
        
        public static string MeasureFilterNotAllowedMessage {
            get {
                return ResourceManager.GetString("MeasureFilterNotAllowedMessage", resourceCulture);
            }
        }
        
        public static string MeasureFiltersNumericMessage {
            get {
                return ResourceManager.GetString("MeasureFiltersNumericMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each read costs one GetString call. A caller that shows this message in a loop repeats
        /// the lookup every time, because nothing in this property remembers the last answer.
        /// </summary>
        public static string MeasureNotAllowedInQueryMessage {
            get {
                return ResourceManager.GetString("MeasureNotAllowedInQueryMessage", resourceCulture);
            }
        }
        
        public static string MeasuresAndDimensionsCaption {
            get {
                return ResourceManager.GetString("MeasuresAndDimensionsCaption", resourceCulture);
            }
        }
        
        public static string MeasuresArgumentDescription {
            get {
                return ResourceManager.GetString("MeasuresArgumentDescription", resourceCulture);
            }
        }
        
        public static string MeasuresCaption {
            get {
                return ResourceManager.GetString("MeasuresCaption", resourceCulture);
            }
        }
        
        public static string MeasuresEqualsDescription {
            get {
                return ResourceManager.GetString("MeasuresEqualsDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key differs from MeasureNotAllowedInQueryMessage only by the inserted word Only.
        /// That makes the two separate entries, and a single-word slip in either literal would
        /// return the other text or none at all.
        /// </summary>
        public static string MeasuresOnlyNotAllowedInQueryMessage {
            get {
                return ResourceManager.GetString("MeasuresOnlyNotAllowedInQueryMessage", resourceCulture);
            }
        }
        
        public static string MembersCaption {
            get {
                return ResourceManager.GetString("MembersCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Static access means no instance of StringResources is created. Callers read
        /// StringResources.MergedOutsideReplicatorRegionMessage directly, and all such reads share
        /// the one resourceCulture member.
        /// </summary>
        public static string MergedOutsideReplicatorRegionMessage {
            get {
                return ResourceManager.GetString("MergedOutsideReplicatorRegionMessage", resourceCulture);
            }
        }
        
        public static string MexicoCaption {
            get {
                return ResourceManager.GetString("MexicoCaption", resourceCulture);
            }
        }
        
        public static string MicronesiaCaption {
            get {
                return ResourceManager.GetString("MicronesiaCaption", resourceCulture);
            }
        }
        
        public static string Microsoft365Caption {
            get {
                return ResourceManager.GetString("Microsoft365Caption", resourceCulture);
            }
        }
        
        public static string MinutesCaption {
            get {
                return ResourceManager.GetString("MinutesCaption", resourceCulture);
            }
        }
        
        public static string MinutesToWaitCaption {
            get {
                return ResourceManager.GetString("MinutesToWaitCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Returns text only: reading this property performs no version comparison. The caller
        /// decides when the message applies and supplies any values it mentions.
        /// </summary>
        public static string MismatchedCodeunitVersionMessage {
            get {
                return ResourceManager.GetString("MismatchedCodeunitVersionMessage", resourceCulture);
            }
        }
        
        public static string MissingFieldMessage {
            get {
                return ResourceManager.GetString("MissingFieldMessage", resourceCulture);
            }
        }
        
        public static string MissingFileNameMessage {
            get {
                return ResourceManager.GetString("MissingFileNameMessage", resourceCulture);
            }
        }
        
        public static string MissingFlowFilterFieldMessage {
            get {
                return ResourceManager.GetString("MissingFlowFilterFieldMessage", resourceCulture);
            }
        }
        
        public static string MissingIisCredentialsMessage {
            get {
                return ResourceManager.GetString("MissingIisCredentialsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key is the property name exactly as spelled, MissingPrinoRioServerMessage. Changing
        /// the spelling in either the literal or the resource data without the other breaks the
        /// match and passes the unresolved result straight to the caller.
        /// </summary>
        public static string MissingPrinoRioServerMessage {
            get {
                return ResourceManager.GetString("MissingPrinoRioServerMessage", resourceCulture);
            }
        }
        
        public static string MissingLinkFieldsMessage {
            get {
                return ResourceManager.GetString("MissingLinkFieldsMessage", resourceCulture);
            }
        }
        
        public static string MissingLookupFieldMessage {
            get {
                return ResourceManager.GetString("MissingLookupFieldMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// Long keys behave like short ones: the full name is passed unchanged and no part of it is
        /// shortened or split, so the resource entry must carry the identical long name.
        /// </summary>
        public static string MissingOffice365AuthorizationConfigurationValuesMessage {
            get {
                return ResourceManager.GetString("MissingOffice365AuthorizationConfigurationValuesMessage", resourceCulture);
            }
        }
        
        public static string MissingSortFieldMessage {
            get {
                return ResourceManager.GetString("MissingSortFieldMessage", resourceCulture);
            }
        }
        
        public static string MissingSumFieldMessage {
            get {
                return ResourceManager.GetString("MissingSumFieldMessage", resourceCulture);
            }
        }
        
        public static string MissingTableMessage {
            get {
                return ResourceManager.GetString("MissingTableMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// A key without Caption or Message in the middle is handled the same way. GetString
        /// receives MissingWhatMessage verbatim together with the current culture.
        /// </summary>
        public static string MissingWhatMessage {
            get {
                return ResourceManager.GetString("MissingWhatMessage", resourceCulture);
            }
        }
        
        public static string ModeCaption {
            get {
                return ResourceManager.GetString("ModeCaption", resourceCulture);
            }
        }
        
        public static string ModifiedCaption {
            get {
                return ResourceManager.GetString("ModifiedCaption", resourceCulture);
            }
        }
        
        public static string MoldovaCaption {
            get {
                return ResourceManager.GetString("MoldovaCaption", resourceCulture);
            }
        }
        
        public static string MonacoCaption {
            get {
                return ResourceManager.GetString("MonacoCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Weekday and month entries are fixed text per culture. Their wording follows
        /// resourceCulture, not the system clock or calendar, because the getter passes only the
        /// culture member and no date.
        /// </summary>
        public static string MondayCaption {
            get {
                return ResourceManager.GetString("MondayCaption", resourceCulture);
            }
        }
        
        public static string MongoliaCaption {
            get {
                return ResourceManager.GetString("MongoliaCaption", resourceCulture);
            }
        }
        
        public static string MonthCaption {
            get {
                return ResourceManager.GetString("MonthCaption", resourceCulture);
            }
        }
        
        public static string MonthDescription {
            get {
                return ResourceManager.GetString("MonthDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// MonthPluralCaption and MonthsCaption below are distinct keys. Each resolves
        /// independently, so they may hold different text even though their names overlap.
        /// </summary>
        public static string MonthPluralCaption {
            get {
                return ResourceManager.GetString("MonthPluralCaption", resourceCulture);
            }
        }
        
        public static string MonthsCaption {
            get {
                return ResourceManager.GetString("MonthsCaption", resourceCulture);
            }
        }
        
        public static string MontserratCaption {
            get {
                return ResourceManager.GetString("MontserratCaption", resourceCulture);
            }
        }
        
        public static string MoreFeaturesCaption {
            get {
                return ResourceManager.GetString("MoreFeaturesCaption", resourceCulture);
            }
        }
        
        public static string MoreInformationCaption {
            get {
                return ResourceManager.GetString("MoreInformationCaption", resourceCulture);
            }
        }
        
        public static string MoreInformationMessage {
            get {
                return ResourceManager.GetString("MoreInformationMessage", resourceCulture);
            }
        }
        
        public static string MoroccoCaption {
            get {
                return ResourceManager.GetString("MoroccoCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Error-message entries such as this one only supply wording. Raising or displaying the
        /// error, and filling in any details, is left to the caller.
        /// </summary>
        public static string MoveSnippetErrorMessage {
            get {
                return ResourceManager.GetString("MoveSnippetErrorMessage", resourceCulture);
            }
        }
        
        public static string MozambiqueCaption {
            get {
                return ResourceManager.GetString("MozambiqueCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key begins with Msal and keeps that casing exactly. The next entry's key likewise
        /// contains WSTrustADFS in its stated casing, which the resource entry must reproduce.
        /// </summary>
        public static string MsalAuthenticationFailedConsentRequiredMessage {
            get {
                return ResourceManager.GetString("MsalAuthenticationFailedConsentRequiredMessage", resourceCulture);
            }
        }
        
        public static string MsalWSTrustADFSConfigurationErrorMessage {
            get {
                return ResourceManager.GetString("MsalWSTrustADFSConfigurationErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Multifactor entries share a prefix but no code. The six properties from here to
        /// MultifactorTenantCaption each look up their own full key, so adding or removing one
        /// affects none of the others.
        /// </summary>
        public static string MultifactorCaption {
            get {
                return ResourceManager.GetString("MultifactorCaption", resourceCulture);
            }
        }
        
        public static string MultifactorClientCaption {
            get {
                return ResourceManager.GetString("MultifactorClientCaption", resourceCulture);
            }
        }
        
        public static string MultifactorDescriptionCaption {
            get {
                return ResourceManager.GetString("MultifactorDescriptionCaption", resourceCulture);
            }
        }
        
        public static string MultifactorRedirectCaption {
            get {
                return ResourceManager.GetString("MultifactorRedirectCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Returns a caption string only, never a stored secret value. Like every getter here, it
        /// reads nothing but the resource text for its key.
        /// </summary>
        public static string MultifactorSecretCaption {
            get {
                return ResourceManager.GetString("MultifactorSecretCaption", resourceCulture);
            }
        }
        
        public static string MultifactorTenantCaption {
            get {
                return ResourceManager.GetString("MultifactorTenantCaption", resourceCulture);
            }
        }
        
        public static string MultipleFieldsSelectedDragToSheetCaption {
            get {
                return ResourceManager.GetString("MultipleFieldsSelectedDragToSheetCaption", resourceCulture);
            }
        }
        
        public static string MultipleItemsSelectedDragToSheetCaption {
            get {
                return ResourceManager.GetString("MultipleItemsSelectedDragToSheetCaption", resourceCulture);
            }
        }
        
        public static string MultipleLevelsFromSameHierarchyNotAllowedMessage {
            get {
                return ResourceManager.GetString("MultipleLevelsFromSameHierarchyNotAllowedMessage", resourceCulture);
            }
        }
        
        public static string MultipleReportsCaption {
            get {
                return ResourceManager.GetString("MultipleReportsCaption", resourceCulture);
            }
        }
        
        public static string MultipleTaskDeleteMessage {
            get {
                return ResourceManager.GetString("MultipleTaskDeleteMessage", resourceCulture);
            }
        }
        
        public static string MultiprotocolCaption {
            get {
                return ResourceManager.GetString("MultiprotocolCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Seven MultitenantApp entries follow, each ending in PropertyCaption. They resolve
        /// independently, and their shared prefix is only part of each key.
        /// </summary>
        public static string MultitenantAppAuthenticationTypePropertyCaption {
            get {
                return ResourceManager.GetString("MultitenantAppAuthenticationTypePropertyCaption", resourceCulture);
            }
        }
        
        public static string MultitenantAppCommandTimeoutPropertyCaption {
            get {
                return ResourceManager.GetString("MultitenantAppCommandTimeoutPropertyCaption", resourceCulture);
            }
        }
        
        public static string MultitenantAppDatabasePropertyCaption {
            get {
                return ResourceManager.GetString("MultitenantAppDatabasePropertyCaption", resourceCulture);
            }
        }
        
        public static string MultitenantAppDomainPropertyCaption {
            get {
                return ResourceManager.GetString("MultitenantAppDomainPropertyCaption", resourceCulture);
            }
        }
        
        public static string MultitenantAppPasswordPropertyCaption {
            get {
                return ResourceManager.GetString("MultitenantAppPasswordPropertyCaption", resourceCulture);
            }
        }
        
        public static string MultitenantAppServerPropertyCaption {
            get {
                return ResourceManager.GetString("MultitenantAppServerPropertyCaption", resourceCulture);
            }
        }
        
        public static string MultitenantAppUserIdPropertyCaption {
            get {
                return ResourceManager.GetString("MultitenantAppUserIdPropertyCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// The V2 suffix is part of the key, so this getter reads only the entry whose name ends in
        /// V2. An entry with the same name minus the suffix, if the resource data holds one, is
        /// never consulted here.
        /// </summary>
        public static string MustInstallJetFinancialsWithWebInstallV2 {
            get {
                return ResourceManager.GetString("MustInstallJetFinancialsWithWebInstallV2", resourceCulture);
            }
        }
        
        /// <summary>
        /// Also ends in V2 and so reads only the suffixed entry. Keeping the suffix in the literal
        /// is what ties this property to that entry rather than an unsuffixed one.
        /// </summary>
        public static string MustSignIntoOffice365MessageV2 {
            get {
                return ResourceManager.GetString("MustSignIntoOffice365MessageV2", resourceCulture);
            }
        }
        
        public static string MyanmarCaption {
            get {
                return ResourceManager.GetString("MyanmarCaption", resourceCulture);
            }
        }
        
        public static string NameCannotBeBlankMessage {
            get {
                return ResourceManager.GetString("NameCannotBeBlankMessage", resourceCulture);
            }
        }
        
        public static string NameCaption {
            get {
                return ResourceManager.GetString("NameCaption", resourceCulture);
            }
        }
        
        public static string NameConflictCaption {
            get {
                return ResourceManager.GetString("NameConflictCaption", resourceCulture);
            }
        }
        
        public static string NamedPipesCaption {
            get {
                return ResourceManager.GetString("NamedPipesCaption", resourceCulture);
            }
        }
        
        public static string NamedRangeSelectionMessage {
            get {
                return ResourceManager.GetString("NamedRangeSelectionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// Returns wording only; reading this property compares no names. Whatever uniqueness check
        /// displays it runs in the caller.
        /// </summary>
        public static string NameMustBeUniqueMessage {
            get {
                return ResourceManager.GetString("NameMustBeUniqueMessage", resourceCulture);
            }
        }
        
        public static string NamesCaption {
            get {
                return ResourceManager.GetString("NamesCaption", resourceCulture);
            }
        }
        
        public static string NamibiaCaption {
            get {
                return ResourceManager.GetString("NamibiaCaption", resourceCulture);
            }
        }
        
        public static string NauruCaption {
            get {
                return ResourceManager.GetString("NauruCaption", resourceCulture);
            }
        }
        
        public static string Nav2013DataSourceIncompatibleMessage {
            get {
                return ResourceManager.GetString("Nav2013DataSourceIncompatibleMessage", resourceCulture);
            }
        }
        
        public static string NavAuthenticationCaption {
            get {
                return ResourceManager.GetString("NavAuthenticationCaption", resourceCulture);
            }
        }
        
        public static string NavCFrontErrorCodeCaption {
            get {
                return ResourceManager.GetString("NavCFrontErrorCodeCaption", resourceCulture);
            }
        }
        
        public static string NavCFrontErrorMessage {
            get {
                return ResourceManager.GetString("NavCFrontErrorMessage", resourceCulture);
            }
        }
        
        public static string NavCFrontErrorModuleCaption {
            get {
                return ResourceManager.GetString("NavCFrontErrorModuleCaption", resourceCulture);
            }
        }
        
        public static string NavClientDirectoryPropertyCaption {
            get {
                return ResourceManager.GetString("NavClientDirectoryPropertyCaption", resourceCulture);
            }
        }
        
        public static string NavClientIncompatibleMessage {
            get {
                return ResourceManager.GetString("NavClientIncompatibleMessage", resourceCulture);
            }
        }
        
        public static string NavClientMissingMessage {
            get {
                return ResourceManager.GetString("NavClientMissingMessage", resourceCulture);
            }
        }
        
        public static string NavCompanyArgumentDescription {
            get {
                return ResourceManager.GetString("NavCompanyArgumentDescription", resourceCulture);
            }
        }
        
        public static string NavDatabaseConversionMessage {
            get {
                return ResourceManager.GetString("NavDatabaseConversionMessage", resourceCulture);
            }
        }
        
        public static string NavDatabaseFilesCaption {
            get {
                return ResourceManager.GetString("NavDatabaseFilesCaption", resourceCulture);
            }
        }
        
        public static string NavDimensionRelationshipNotFoundMessage {
            get {
                return ResourceManager.GetString("NavDimensionRelationshipNotFoundMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// Underscore names are passed verbatim, underscore included. The four NavDrilldownType_
        /// entries here differ only in the text after it, and each resolves on its own complete
        /// key.
        /// </summary>
        public static string NavDrilldownType_ClassicClient {
            get {
                return ResourceManager.GetString("NavDrilldownType_ClassicClient", resourceCulture);
            }
        }
        
        public static string NavDrilldownType_Grid {
            get {
                return ResourceManager.GetString("NavDrilldownType_Grid", resourceCulture);
            }
        }
        
        /// <summary>
        /// The trailing 2 belongs to the key NavDrilldownType_RoleTailoredClient2. The same applies
        /// to NavDrilldownType_WebClient2 below, so any entries without that digit are not read by
        /// these getters.
        /// </summary>
        public static string NavDrilldownType_RoleTailoredClient2 {
            get {
                return ResourceManager.GetString("NavDrilldownType_RoleTailoredClient2", resourceCulture);
            }
        }
        
        public static string NavDrilldownType_WebClient2 {
            get {
                return ResourceManager.GetString("NavDrilldownType_WebClient2", resourceCulture);
            }
        }
        
        public static string NavigationPageGenericValidationErrorMessage {
            get {
                return ResourceManager.GetString("NavigationPageGenericValidationErrorMessage", resourceCulture);
            }
        }
        
        public static string NavigatorUserAccessRulesErrorMessage {
            get {
                return ResourceManager.GetString("NavigatorUserAccessRulesErrorMessage", resourceCulture);
            }
        }
        
        public static string NavisionCaption {
            get {
                return ResourceManager.GetString("NavisionCaption", resourceCulture);
            }
        }
        
        public static string NavisionClientFolderBrowserDescription {
            get {
                return ResourceManager.GetString("NavisionClientFolderBrowserDescription", resourceCulture);
            }
        }
        
        public static string NavisionDatabaseFilesCaption {
            get {
                return ResourceManager.GetString("NavisionDatabaseFilesCaption", resourceCulture);
            }
        }
        
        public static string NavisionDatabaseServerCaption {
            get {
                return ResourceManager.GetString("NavisionDatabaseServerCaption", resourceCulture);
            }
        }
        
        public static string NavisionObjectFileCaption {
            get {
                return ResourceManager.GetString("NavisionObjectFileCaption", resourceCulture);
            }
        }
        
        public static string NavisionWebServiceCaption {
            get {
                return ResourceManager.GetString("NavisionWebServiceCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// The two NavKeyAlgorithm_ entries each supply one string. Nothing in them selects or runs
        /// an algorithm; they only return the text stored under their keys.
        /// </summary>
        public static string NavKeyAlgorithm_PrioritizeLeft {
            get {
                return ResourceManager.GetString("NavKeyAlgorithm_PrioritizeLeft", resourceCulture);
            }
        }
        
        public static string NavKeyAlgorithm_PrioritizeMost {
            get {
                return ResourceManager.GetString("NavKeyAlgorithm_PrioritizeMost", resourceCulture);
            }
        }
        
        public static string NavLicenseExpiredMessage {
            get {
                return ResourceManager.GetString("NavLicenseExpiredMessage", resourceCulture);
            }
        }
        
        public static string NavLicenseMissingCFrontMessage {
            get {
                return ResourceManager.GetString("NavLicenseMissingCFrontMessage", resourceCulture);
            }
        }
        
        public static string NavLicenseMissingMessage {
            get {
                return ResourceManager.GetString("NavLicenseMissingMessage", resourceCulture);
            }
        }
        
        public static string NavLicenseNumberNotRetrievedMessage {
            get {
                return ResourceManager.GetString("NavLicenseNumberNotRetrievedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// Starts the seven NavNetType_ entries. The first three continue with Native and the next
        /// four with Sql, but every one is an independent lookup of its full name.
        /// </summary>
        public static string NavNetType_NativeNetB {
            get {
                return ResourceManager.GetString("NavNetType_NativeNetB", resourceCulture);
            }
        }
        
        public static string NavNetType_NativeSecureTcp {
            get {
                return ResourceManager.GetString("NavNetType_NativeSecureTcp", resourceCulture);
            }
        }
        
        public static string NavNetType_NativeTcp {
            get {
                return ResourceManager.GetString("NavNetType_NativeTcp", resourceCulture);
            }
        }
        
        public static string NavNetType_SqlDefault {
            get {
                return ResourceManager.GetString("NavNetType_SqlDefault", resourceCulture);
            }
        }
        
        public static string NavNetType_SqlMultiProtocol {
            get {
                return ResourceManager.GetString("NavNetType_SqlMultiProtocol", resourceCulture);
            }
        }
        
        public static string NavNetType_SqlNamedPipe {
            get {
                return ResourceManager.GetString("NavNetType_SqlNamedPipe", resourceCulture);
            }
        }
        
        public static string NavNetType_SqlTcpSocket {
            get {
                return ResourceManager.GetString("NavNetType_SqlTcpSocket", resourceCulture);
            }
        }
        
        public static string NavObjectFileNotSpecifiedMessage {
            get {
                return ResourceManager.GetString("NavObjectFileNotSpecifiedMessage", resourceCulture);
            }
        }
        
        public static string NavPasswordPropertyCaption {
            get {
                return ResourceManager.GetString("NavPasswordPropertyCaption", resourceCulture);
            }
        }
        
        public static string NavRecordIDFieldTypeNotSupportedMessage {
            get {
                return ResourceManager.GetString("NavRecordIDFieldTypeNotSupportedMessage", resourceCulture);
            }
        }
        
        public static string NavRemoteServiceHeader {
            get {
                return ResourceManager.GetString("NavRemoteServiceHeader", resourceCulture);
            }
        }
        
        public static string NavRequiredPermissionMessage {
            get {
                return ResourceManager.GetString("NavRequiredPermissionMessage", resourceCulture);
            }
        }
        
        public static string NavRolesEnforcedForWindowsUserMessage {
            get {
                return ResourceManager.GetString("NavRolesEnforcedForWindowsUserMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// Four NavSchemaObjectDropFormat_ entries follow. NavSchemaObjectDropFormat_Number and
        /// NavSchemaObjectDropFormat_NumberCaption are separate keys, even though one name contains
        /// the other, so each has its own text.
        /// </summary>
        public static string NavSchemaObjectDropFormat_Caption {
            get {
                return ResourceManager.GetString("NavSchemaObjectDropFormat_Caption", resourceCulture);
            }
        }
        
        public static string NavSchemaObjectDropFormat_Name {
            get {
                return ResourceManager.GetString("NavSchemaObjectDropFormat_Name", resourceCulture);
            }
        }
        
        public static string NavSchemaObjectDropFormat_Number {
            get {
                return ResourceManager.GetString("NavSchemaObjectDropFormat_Number", resourceCulture);
            }
        }
        
        public static string NavSchemaObjectDropFormat_NumberCaption {
            get {
                return ResourceManager.GetString("NavSchemaObjectDropFormat_NumberCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three NavServerType_ entries, with the endings Local, Native and Sql, each return
        /// only their own resource text.
        /// </summary>
        public static string NavServerType_Local {
            get {
                return ResourceManager.GetString("NavServerType_Local", resourceCulture);
            }
        }
        
        public static string NavServerType_Native {
            get {
                return ResourceManager.GetString("NavServerType_Native", resourceCulture);
            }
        }
        
        public static string NavServerType_Sql {
            get {
                return ResourceManager.GetString("NavServerType_Sql", resourceCulture);
            }
        }
        
        /// <summary>
        /// The trailing 2 is part of the key, as it is in NavSqlServerAccountMessage2 below. An
        /// entry named without the digit would not be read by either getter.
        /// </summary>
        public static string NavSqlAccountPermissionsMessage2 {
            get {
                return ResourceManager.GetString("NavSqlAccountPermissionsMessage2", resourceCulture);
            }
        }
        
        public static string NavSqlServerAccountMessage2 {
            get {
                return ResourceManager.GetString("NavSqlServerAccountMessage2", resourceCulture);
            }
        }
        
        public static string NavUnknownCFrontErrorMessage {
            get {
                return ResourceManager.GetString("NavUnknownCFrontErrorMessage", resourceCulture);
            }
        }
        
        public static string NavUploadSpecifyFormMessage {
            get {
                return ResourceManager.GetString("NavUploadSpecifyFormMessage", resourceCulture);
            }
        }
        
        public static string NavUserIdPropertyCaption {
            get {
                return ResourceManager.GetString("NavUserIdPropertyCaption", resourceCulture);
            }
        }
        
        public static string NavUserPasswordAuthenticationCaption {
            get {
                return ResourceManager.GetString("NavUserPasswordAuthenticationCaption", resourceCulture);
            }
        }
        
        public static string NavWebClientDateFlowFiltersRemovedMessage {
            get {
                return ResourceManager.GetString("NavWebClientDateFlowFiltersRemovedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// First of the seven NavWebServiceAuthenticationType_ entries, which run to the Windows
        /// entry. Each passes its complete underscore name as the key, and none influences how
        /// authentication is performed.
        /// </summary>
        public static string NavWebServiceAuthenticationType_AccessControlService {
            get {
                return ResourceManager.GetString("NavWebServiceAuthenticationType_AccessControlService", resourceCulture);
            }
        }
        
        public static string NavWebServiceAuthenticationType_Dynamics365 {
            get {
                return ResourceManager.GetString("NavWebServiceAuthenticationType_Dynamics365", resourceCulture);
            }
        }
        
        public static string NavWebServiceAuthenticationType_NavUserPassword {
            get {
                return ResourceManager.GetString("NavWebServiceAuthenticationType_NavUserPassword", resourceCulture);
            }
        }
        
        public static string NavWebServiceAuthenticationType_Office365 {
            get {
                return ResourceManager.GetString("NavWebServiceAuthenticationType_Office365", resourceCulture);
            }
        }
        
        public static string NavWebServiceAuthenticationType_ServiceToService {
            get {
                return ResourceManager.GetString("NavWebServiceAuthenticationType_ServiceToService", resourceCulture);
            }
        }
        
        public static string NavWebServiceAuthenticationType_UserName {
            get {
                return ResourceManager.GetString("NavWebServiceAuthenticationType_UserName", resourceCulture);
            }
        }
        
        public static string NavWebServiceAuthenticationType_Windows {
            get {
                return ResourceManager.GetString("NavWebServiceAuthenticationType_Windows", resourceCulture);
            }
        }
        
        public static string NavWebServiceConfigurationRequiredMessage {
            get {
                return ResourceManager.GetString("NavWebServiceConfigurationRequiredMessage", resourceCulture);
            }
        }
        
        public static string NeedHelpMessage {
            get {
                return ResourceManager.GetString("NeedHelpMessage", resourceCulture);
            }
        }
        
        public static string NepalCaption {
            get {
                return ResourceManager.GetString("NepalCaption", resourceCulture);
            }
        }
        
        public static string NestedJfxCaption {
            get {
                return ResourceManager.GetString("NestedJfxCaption", resourceCulture);
            }
        }
        
        public static string NestedLinkFieldsNotSupportedByDataProviderMessage {
            get {
                return ResourceManager.GetString("NestedLinkFieldsNotSupportedByDataProviderMessage", resourceCulture);
            }
        }
        
        public static string NetBCaption {
            get {
                return ResourceManager.GetString("NetBCaption", resourceCulture);
            }
        }
        
        public static string NetherlandsCaption {
            get {
                return ResourceManager.GetString("NetherlandsCaption", resourceCulture);
            }
        }
        
        public static string NetTypePropertyCaption {
            get {
                return ResourceManager.GetString("NetTypePropertyCaption", resourceCulture);
            }
        }
        
        public static string NeverCaption {
            get {
                return ResourceManager.GetString("NeverCaption", resourceCulture);
            }
        }
        
        public static string NeverRunCaption {
            get {
                return ResourceManager.GetString("NeverRunCaption", resourceCulture);
            }
        }
        
        public static string NewAssignmentCaption {
            get {
                return ResourceManager.GetString("NewAssignmentCaption", resourceCulture);
            }
        }
        
        public static string NewCaledoniaCaption {
            get {
                return ResourceManager.GetString("NewCaledoniaCaption", resourceCulture);
            }
        }
        
        public static string NewCaption {
            get {
                return ResourceManager.GetString("NewCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Eight NewDataSourceConnectionType entries start here, through
        /// NewDataSourceConnectionTypeSelectConnectionCaption. Their long shared prefix is part of
        /// every key, so the resource entries must repeat it in full.
        /// </summary>
        public static string NewDataSourceConnectionTypeBusinessCentralWebServicesCloudCaption {
            get {
                return ResourceManager.GetString("NewDataSourceConnectionTypeBusinessCentralWebServicesCloudCaption", resourceCulture);
            }
        }
        
        public static string NewDataSourceConnectionTypeBusinessCentralWebServicesOnPremCaption {
            get {
                return ResourceManager.GetString("NewDataSourceConnectionTypeBusinessCentralWebServicesOnPremCaption", resourceCulture);
            }
        }
        
        public static string NewDataSourceConnectionTypeNavisionSqlCaption {
            get {
                return ResourceManager.GetString("NewDataSourceConnectionTypeNavisionSqlCaption", resourceCulture);
            }
        }
        
        public static string NewDataSourceConnectionTypeNavisionSqlMultitenantCaption {
            get {
                return ResourceManager.GetString("NewDataSourceConnectionTypeNavisionSqlMultitenantCaption", resourceCulture);
            }
        }
        
        public static string NewDataSourceConnectionTypeNavisionWebServiceCaption {
            get {
                return ResourceManager.GetString("NewDataSourceConnectionTypeNavisionWebServiceCaption", resourceCulture);
            }
        }
        
        public static string NewDataSourceConnectionTypeOnPremisesDataServiceCaption {
            get {
                return ResourceManager.GetString("NewDataSourceConnectionTypeOnPremisesDataServiceCaption", resourceCulture);
            }
        }
        
        public static string NewDataSourceConnectionTypeRemoteDataServiceCaption {
            get {
                return ResourceManager.GetString("NewDataSourceConnectionTypeRemoteDataServiceCaption", resourceCulture);
            }
        }
        
        public static string NewDataSourceConnectionTypeSelectConnectionCaption {
            get {
                return ResourceManager.GetString("NewDataSourceConnectionTypeSelectConnectionCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Ten NewDataSourceType entries follow, from BusinessCentral through Warehouse. Their keys
        /// lack the word Connection, which keeps them distinct from the group above even where the
        /// remaining words overlap.
        /// </summary>
        public static string NewDataSourceTypeBusinessCentralCaption {
            get {
                return ResourceManager.GetString("NewDataSourceTypeBusinessCentralCaption", resourceCulture);
            }
        }
        
        public static string NewDataSourceTypeCloudConnectorCaption {
            get {
                return ResourceManager.GetString("NewDataSourceTypeCloudConnectorCaption", resourceCulture);
            }
        }
        
        public static string NewDataSourceTypeCubeCaption {
            get {
                return ResourceManager.GetString("NewDataSourceTypeCubeCaption", resourceCulture);
            }
        }
        
        public static string NewDataSourceTypeGreatPlainsCaption {
            get {
                return ResourceManager.GetString("NewDataSourceTypeGreatPlainsCaption", resourceCulture);
            }
        }
        
        public static string NewDataSourceTypeNavision2009Caption {
            get {
                return ResourceManager.GetString("NewDataSourceTypeNavision2009Caption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Here the V1 suffix comes after Caption, and the key
        /// NewDataSourceTypeNavision2013CaptionV1 includes it. A name ending in Caption alone would
        /// be a different entry.
        /// </summary>
        public static string NewDataSourceTypeNavision2013CaptionV1 {
            get {
                return ResourceManager.GetString("NewDataSourceTypeNavision2013CaptionV1", resourceCulture);
            }
        }
        
        public static string NewDataSourceTypeOtherCaption {
            get {
                return ResourceManager.GetString("NewDataSourceTypeOtherCaption", resourceCulture);
            }
        }
        
        public static string NewDataSourceTypeSelectDatabaseCaption {
            get {
                return ResourceManager.GetString("NewDataSourceTypeSelectDatabaseCaption", resourceCulture);
            }
        }
        
        public static string NewDataSourceTypeSynapseWithFAndSCCaption {
            get {
                return ResourceManager.GetString("NewDataSourceTypeSynapseWithFAndSCCaption", resourceCulture);
            }
        }
        
        public static string NewDataSourceTypeWarehouseCaption {
            get {
                return ResourceManager.GetString("NewDataSourceTypeWarehouseCaption", resourceCulture);
            }
        }
        
        public static string NewFolderCaption {
            get {
                return ResourceManager.GetString("NewFolderCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like several others here, this name ends in neither Caption nor Message, yet the getter
        /// is identical, because the suffix only shapes the key string. Any placeholder in the
        /// stored folder name stays unformatted for the caller to fill in.
        /// </summary>
        public static string NewFolderName {
            get {
                return ResourceManager.GetString("NewFolderName", resourceCulture);
            }
        }
        
        public static string NewFunctionsNotAllowedMessage {
            get {
                return ResourceManager.GetString("NewFunctionsNotAllowedMessage", resourceCulture);
            }
        }
        
        public static string NewScheduledTaskCaption {
            get {
                return ResourceManager.GetString("NewScheduledTaskCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Adding an entry means writing another property of this same shape whose key literal
        /// matches both its name and an entry in the resource data. A property whose key has no
        /// entry still compiles, since the key is a plain string, so such a mismatch only shows up
        /// when the property is read.
        /// </summary>
        public static string NewSnippetCaption {
            get {
                // As with every getter in the class, the result comes back exactly as GetString
                // supplies it for resourceCulture, with no caching, trimming or default text.
                return ResourceManager.GetString("NewSnippetCaption", resourceCulture);
            }
        }
    }
}
