namespace PRIVIVAN.Automotive.Citrix.Common.Darva {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class DarvaResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DarvaResource() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PRIVIVAN.Automotive.Citrix.Common.Darva.DarvaResource", typeof(DarvaResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &lt;?xml version=&quot;1.0&quot; encoding=&quot;ISO-8859-1&quot;?&gt;
        ///&lt;Context&gt;
        ///	&lt;Application&gt;EDI+P&lt;/Application&gt;
        ///	&lt;ApplicationVersion&gt;12.00.001E&lt;/ApplicationVersion&gt;
        ///	&lt;ProtocolVersion&gt;E + 001F&lt;/ProtocolVersion&gt;
        ///	&lt;Users&gt;
        ///		&lt;Password&gt;XXXXXXXX&lt;/Password&gt;
        ///		&lt;User&gt;EDI&lt;/User&gt;
        ///	&lt;/Users&gt;
        ///	&lt;Connection&gt;
        ///		&lt;Mode&gt;{0}&lt;/Mode&gt;
        ///		&lt;Service&gt;{3}&lt;/Service&gt;
        ///		&lt;Station&gt;{1}&lt;/Station&gt;
        ///	&lt;/Connection&gt;
        ///	&lt;Customer&gt;
        ///		&lt;Numero&gt;{4}&lt;/ [le reste de la chaîne a été tronqué]&quot;.
        /// </summary>
        internal static string darva_context {
            get {
                return ResourceManager.GetString("darva_context", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le répertoire de destination du fichier n&apos;a pu être crée..
        /// </summary>
        internal static string DestintationDirectoryCreationError {
            get {
                return ResourceManager.GetString("DestintationDirectoryCreationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le répertoire d&apos;installation de Darva (\Ol_{0}\) n&apos;a pu être joint.
        /// </summary>
        internal static string EditelContextFolderPathNotFound {
            get {
                return ResourceManager.GetString("EditelContextFolderPathNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier de contexte Darva n&apos;a pu être produit.
        /// </summary>
        internal static string EditelContextWriteError {
            get {
                return ResourceManager.GetString("EditelContextWriteError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La valeur du numéro de client est obligatoire..
        /// </summary>
        internal static string EditelCustomerNumberMandatory {
            get {
                return ResourceManager.GetString("EditelCustomerNumberMandatory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier {0} est invalide Consultez que la version du fichier est compatible..
        /// </summary>
        internal static string EditelExeInvalid {
            get {
                return ResourceManager.GetString("EditelExeInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier {0} peut être manquant. Consultez votre installation Darva..
        /// </summary>
        internal static string EditelExeNotFound {
            get {
                return ResourceManager.GetString("EditelExeNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La caractéristique du répertoire Editel doit être spécifiée. Veuillez la renseigner..
        /// </summary>
        internal static string EditelFolderPathMustBeSet {
            get {
                return ResourceManager.GetString("EditelFolderPathMustBeSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le répertoire d&apos;installation de Darva n&apos;a pu être joint.
        /// </summary>
        internal static string EditelFolderPathNotFound {
            get {
                return ResourceManager.GetString("EditelFolderPathNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une erreur de connection HTTP a été détectée. Vérifiez votre connexion. Veuillez rejouer cette action..
        /// </summary>
        internal static string EditelHttpError {
            get {
                return ResourceManager.GetString("EditelHttpError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le répertoire du fichier d&apos;entrée n&apos;a pu être créé. Voir le message d&apos;erreur..
        /// </summary>
        internal static string EditelInputMessageFileCreationError {
            get {
                return ResourceManager.GetString("EditelInputMessageFileCreationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La valeur de la clé Darva est obligatoire..
        /// </summary>
        internal static string EditelKeyMandatory {
            get {
                return ResourceManager.GetString("EditelKeyMandatory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Comportant une connexion en mode réseau, le fichier de Lot Darva utilisai pour la lecture ou l&apos;écriture des fichiers d&apos;entrée et sortie est inaccessible..
        /// </summary>
        internal static string EditelNetworkfileReadError {
            get {
                return ResourceManager.GetString("EditelNetworkfileReadError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le répertoire du fichier d&apos;entrée n&apos;a pu être créé. Voir le message d&apos;erreur..
        /// </summary>
        internal static string EditelOutputMessageFileCreationError {
            get {
                return ResourceManager.GetString("EditelOutputMessageFileCreationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier de message entrant Darva n&apos;a pu être lu. Veuillez voir le message d&apos;erreur.
        /// </summary>
        internal static string EditelReceivedFileReadFailure {
            get {
                return ResourceManager.GetString("EditelReceivedFileReadFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une erreur est survenue lors du processus de débat du tampon Darva. Veuillez voir le message d&apos;erreur.
        /// </summary>
        internal static string EditelReceivedFileUpdateFailure {
            get {
                return ResourceManager.GetString("EditelReceivedFileUpdateFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La caractéristique du chemin vers le fichier Darva n&apos;est pas définie. Veuillez fournir une valeur..
        /// </summary>
        internal static string EditelReceivedMessagePathNotSet {
            get {
                return ResourceManager.GetString("EditelReceivedMessagePathNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier Darva de message sortant n&apos;a pu être ouvert avant écriture. Veuillez voir le message d&apos;erreur.
        /// </summary>
        internal static string EditelSenddFileReadFailure {
            get {
                return ResourceManager.GetString("EditelSenddFileReadFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une erreur est survenue lors de l&apos;emission de messages Darva. Pour un détail supplémentaire sur l&apos;erreur, veuiller utiliser la fonction CanalVert.
        /// </summary>
        internal static string EditelSendError {
            get {
                return ResourceManager.GetString("EditelSendError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier Darva &apos;sentMessages.xml&apos; ne respecte pas une structure attendue. Vérifiez que le fichier appartient bien aux échanges Citrix/Darva..
        /// </summary>
        internal static string EditelSendFileInvalidFormat {
            get {
                return ResourceManager.GetString("EditelSendFileInvalidFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier Darva de message sortant n&apos;a pu être récrit. Veuillez voir le message d&apos;erreur.
        /// </summary>
        internal static string EditelSendFileWriteFailure {
            get {
                return ResourceManager.GetString("EditelSendFileWriteFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier Darva de message sortant n&apos;a pu être déterminé. Veuillez fournir un chemin correct (non valide)..
        /// </summary>
        internal static string EditelSendMessagePathNotSet {
            get {
                return ResourceManager.GetString("EditelSendMessagePathNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La valeur du numéro de station est obligatoire..
        /// </summary>
        internal static string EditelStationMandatory {
            get {
                return ResourceManager.GetString("EditelStationMandatory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La valeur du numéro d&apos;abonnement Darva est obligatoire..
        /// </summary>
        internal static string EditelSubscriptionNumberMandatory {
            get {
                return ResourceManager.GetString("EditelSubscriptionNumberMandatory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier Darva &apos;{0}&apos; n&apos;a pu être effacé. Veuillez voir le message d&apos;erreur.
        /// </summary>
        internal static string FileDeleteError {
            get {
                return ResourceManager.GetString("FileDeleteError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier de message ne pouvait être lu (sera relu au prochain cycle) . Veuillez voir le message d&apos;erreur.
        /// </summary>
        internal static string FileReadError {
            get {
                return ResourceManager.GetString("FileReadError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier de réception Darva ne respectait pas une structure valide..
        /// </summary>
        internal static string InvalidDarvaReceivedFileFormat {
            get {
                return ResourceManager.GetString("InvalidDarvaReceivedFileFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à CE Une erreur interne a été détectée: code de commande Editel invalide..
        /// </summary>
        internal static string InvalidEditelCommand {
            get {
                return ResourceManager.GetString("InvalidEditelCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une erreur interne a été détectée: le fichier de contexte Darva généré par FACILITY Citrix est invalide. Veuillez signaler cette erreur au service support..
        /// </summary>
        internal static string InvalidEditelContextFile {
            get {
                return ResourceManager.GetString("InvalidEditelContextFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une erreur est survenue le traitement de l&apos;image. Veuillez voir le message d&apos;erreur: .
        /// </summary>
        internal static string PhotoTransferError {
            get {
                return ResourceManager.GetString("PhotoTransferError", resourceCulture);
            }
        }
    }
}
