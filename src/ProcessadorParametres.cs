/*
 * Reads name=value command-line arguments into settings, then signs a document with a certificate
 * chosen in one of three ways and reports the outcome as an integer code. Executa is the entry
 * point: it loads and validates the arguments, optionally shows a progress window, runs
 * ExecutaProces, shows the success or error text, and closes the window. ExecutaProces uses only
 * the fields that loading filled in, so the arguments must be loaded first. It checks the cseg
 * key, obtains the certificate (and for a disk file its password), and hands both paths to
 * Signador. UltimError carries the exception text from ExecutaProces back to Executa's error
 * message.
 */
using System;
using System.Windows.Forms;

namespace FirmadorFacturae
{
    /// <summary>
    ///     trim en los parámetros en la primera lectura.
    /// </summary>
    class ProcessadorParametres
    {
        public const string TITOL_APLICACIO = "QFACWIN Firma digital";

        /// <summary>
        /// Outcome of argument loading; Executa returns it cast to int, so Correcte is 0 and the
        /// failures run from 1 to 4.
        /// </summary>
        public enum ResultatCarrega
        {
            Correcte,
            ParametreDesconegut,
            FaltaDocumentOrigen,
            FaltaArxiuCertificat,
            FaltaContrasenyaCertificat
        }

        /// <summary>
        /// Outcome of the signing run, also returned as int by Executa. Its values start at 0 as
        /// well, so 1 to 3 can mean either a loading or a running failure.
        /// </summary>
        public enum ResultatExecucio
        {
            Correcte,
            CridaInvalida,
            Excepcio,
            FaltaClau
        }

        /// <summary>
        /// The field holding this starts as SeleccioUsuari, the first value, so leaving out metode
        /// means the user picks a certificate.
        /// </summary>
        public enum Metode
        {
            SeleccioUsuari,
            HashCertificat,
            ArxiuEnDisc
        }

        private string documentOrigen="";
        private string documentDesti="";
        private Metode metodeCertificat;
        private string certificat="";
        private string clauCertificat="";
        private string clauExecucio="";
        private string textSeleccioCertificat = "Seleccione un certificado de la lista";
        private string textIntroducioClau = "Introduzca la clave de su certificado";
        private string textProcesSuperior = "";
        private string textProcesInferior = "";
        private string textFinalCorrecte = "";
        private string textFinalError = "";
        private bool habilitaGui=true;
        private string ultimError;


        /// <summary>
        /// Values set through these properties before Executa survive loading, because
        /// CarregaParametres assigns only the names that appear on the command line.
        /// </summary>
        public string DocumentOrigen
        {
            set { documentOrigen=value; }
            get { return documentOrigen; }
        }

        public string DocumentDesti
        {
            set { documentDesti = value; }
            get { return documentDesti; }
        }

        public Metode MetodeCertificat
        {
            set { metodeCertificat = value; }
            get { return metodeCertificat;}
        }

        public string Certificat
        {
            set { certificat = value; }
            get { return certificat; }
        }

        public string ClauCertificat
        {
            set { clauCertificat = value; }
            get { return clauCertificat; }
        }

        public bool HabilitaGui
        {
            set { habilitaGui = value; }
            get { return habilitaGui;}
        }

        public string UltimError
        {
            get { return ultimError; }
        }

        public string MissatgeSeleccioCertificat
        {
            set { textSeleccioCertificat=value;}
            get { return textSeleccioCertificat; }
        }

        public string MissatgeIntroducioClau
        {
            set { textIntroducioClau=value; }
            get { return textIntroducioClau; }
        }

        public string MissatgeSuperior
        {
            set { textProcesSuperior = value; }
            get { return textProcesSuperior; }
        }

        public string MissatgeInferior
        {
            set { textProcesInferior = value; }
            get { return textProcesInferior; }
        }

        public string MissatgeFinalExit
        {
            set { textFinalCorrecte=value; }
            get { return textFinalCorrecte; }
        }

        public string MissatgeFinalError
        {
            set { textFinalError = value; }
            get { return textFinalError; }
        }


        /// <summary>
        /// Only an exact "S" or "s" counts as true. "Si", "yes", "1" or an empty value all give
        /// false.
        /// </summary>
        private bool ObteParametreBoolea(string value)
        {
            return (value == "S") || (value == "s");
        }

        /// <summary>
        /// The int result is 0 on success, the ResultatCarrega value if loading fails, and
        /// otherwise the ResultatExecucio value.
        /// </summary>
        public int Executa()
        {
            FormProces dialeg_proces=null;
            ultimError = "";
            ResultatCarrega resultat_carrega = CarregaParametres();
            if (resultat_carrega != ResultatCarrega.Correcte)
            {
                return (int)resultat_carrega;
            }

            if (HabilitaGui)
            {
                dialeg_proces = new FormProces();
                dialeg_proces.Text = TITOL_APLICACIO;
                dialeg_proces.setProcessInformation(MissatgeSuperior, MissatgeInferior);
                dialeg_proces.Show();
                // Lets the shown window paint before the signing work blocks the UI thread.
                Application.DoEvents();
            }

            ResultatExecucio resultat = ExecutaProces();
            switch (resultat)
            {
                case ResultatExecucio.Correcte:
                    // An empty msgok or msgerr suppresses the message box. CridaInvalida and
                    // FaltaClau never show one here.
                    if (MissatgeFinalExit != "")
                    {
                        MessageBox.Show(textFinalCorrecte);
                    }
                    break;

                case ResultatExecucio.Excepcio:
                    if (textFinalError != "")
                    {
                        // Excepcio is 2, so msgerr=Error and an exception saying "File not found"
                        // display as "[Error] (2) File not found".
                        MessageBox.Show(string.Format("[{0}] ({1}) {2}",textFinalError, (int)resultat, UltimError));
                    }
                    break;

                case ResultatExecucio.FaltaClau:
                    break;
            }

            if (HabilitaGui && (dialeg_proces!=null))
            {
                dialeg_proces.Close();
            }

            return (int)resultat;
        }

        /// <summary>
        /// Loading stops at the first unknown name and leaves the later arguments unread. If a name
        /// repeats, the last value wins.
        /// </summary>
        public ResultatCarrega CarregaParametres()
        {
            string[] parametres=System.Environment.GetCommandLineArgs();
            string[] valors;
            string parametre;

            // The loop starts at 1 because element 0 of GetCommandLineArgs is the program itself.
            for (int i=1;i<parametres.Length;i++)
            {
                parametre = parametres[i];
                // Each argument has the form name=value. Only the value part is trimmed, so the
                // name must appear without spaces. An argument with no '=' counts as an unknown name.
                valors = parametre.Split(new char[] { '=' }, 2);
                // The split is limited to two parts, so a value may contain '='. For example,
                // "msgok=a=b" sets the message to "a=b".
                if (valors.Length < 2)
                {
                    return ResultatCarrega.ParametreDesconegut;
                }

                for (int j=1;j<valors.Length;j++)
                {
                    valors[j] = valors[j].Trim();
                }

                // Names are matched case-insensitively, but values keep their case, apart from the
                // metode value, which is lowercased.
                switch (valors[0].ToLower())
                {
                    case "origen":
                        documentOrigen = valors[1];
                        break;

                    case "desti":
                        documentDesti = valors[1];
                        break;

                    case "metode":
                        // Any metode value other than "hash" or "arxiu" falls back to user
                        // selection instead of failing.
                        metodeCertificat = Metode.SeleccioUsuari;
                        switch (valors[1].ToLower())
                        {
                            case "hash":
                                metodeCertificat = Metode.HashCertificat;
                                break;

                            case "arxiu":
                                metodeCertificat = Metode.ArxiuEnDisc;
                                break;
                        }
                        break;

                    case "certificat":
                        certificat = valors[1];
                        break;

                    case "claucert":
                        clauCertificat = valors[1];
                        break;

                    case "gui":
                        habilitaGui = ObteParametreBoolea(valors[1]);
                        break;

                    case "msgselcert":
                        textSeleccioCertificat = valors[1];
                        break;

                    case "msgpwd":
                        textIntroducioClau = valors[1];
                        break;

                    case "msgok":
                        textFinalCorrecte = valors[1];
                        break;

                    case "msgerr":
                        textFinalError = valors[1];
                        break;

                    case "msgsup":
                        textProcesSuperior = valors[1];
                        break;

                    case "msginf":
                        textProcesInferior = valors[1];
                        break;

                    case "cseg":
                        clauExecucio = valors[1];
                        break;

                    default:
                        return ResultatCarrega.ParametreDesconegut;
                }
            }

            if (documentOrigen == "")
            {
                return ResultatCarrega.FaltaDocumentOrigen;
            }

            // The hash and file methods both need a certificat value and report the same code when
            // it is missing. User selection fills certificat later.
            if ((metodeCertificat == Metode.HashCertificat) && (certificat == ""))
            {
                return ResultatCarrega.FaltaArxiuCertificat;
            }

            if ((metodeCertificat == Metode.ArxiuEnDisc) && (certificat == ""))
            {
                return ResultatCarrega.FaltaArxiuCertificat;
            }

            // With no desti, the output path is the same as the input path.
            if (documentDesti == "")
            {
                documentDesti = documentOrigen;
            }


            return ResultatCarrega.Correcte;

        }

        /// <summary>
        /// A password given as claucert skips the prompt entirely. The prompt is shown even when
        /// gui is off. Cancelling returns "", which ExecutaProces treats as a missing key.
        /// </summary>
        public string ObteClauUsuari()
        {
            if (clauCertificat != "")
            {
                return clauCertificat;
            }

            string valor_clau;

            FormDemanaClau dialeg = new FormDemanaClau();
            dialeg.TextInformatiu = MissatgeIntroducioClau;
            valor_clau="";
            dialeg.Clau = valor_clau;
            if (dialeg.ShowDialog()==DialogResult.OK)
            {
                valor_clau = dialeg.Clau;
            }

            dialeg.Close();
            // Processes pending messages so the closed dialog disappears before the certificate
            // file is loaded.
            Application.DoEvents();

            return valor_clau;
        }

        /// <summary>
        /// This returns the chosen certificate's thumbprint, or "" on cancel or with no selection.
        /// ExecutaProces passes the result to the store lookup either way.
        /// </summary>
        public string SeleccionaCertificat()
        {
            using (FormEscullCertificat dialeg = new FormEscullCertificat())
            {
                dialeg.TextInformatiu = MissatgeSeleccioCertificat;

                if ((dialeg.ShowDialog()==DialogResult.OK)&&(dialeg.SelectedThumbprint!=""))
                {
                    return dialeg.SelectedThumbprint;
                }
            }

            return "";
        }

        public ResultatExecucio ExecutaProces()
        {
            // The expected cseg value is the current local date as two-digit year, month and day,
            // followed by the machine name. It therefore differs between machines and days. The
            // check runs before any dialog, so a mismatch returns CridaInvalida with no prompt.
            string versio = DateTime.Now.ToString("yyMMdd");
            string machine = Environment.MachineName;
            string clau = string.Format("{0}{1}", versio, machine);
            if (clauExecucio != clau)
            {
                return ResultatExecucio.CridaInvalida;
            }

            Signador signador;
            string clau_privada;

            try
            {
                signador = new Signador();

                switch (metodeCertificat)
                {
                    case Metode.ArxiuEnDisc:
                        // An empty password, whether from the prompt or from the arguments, ends
                        // the run as FaltaClau without trying to load the file.
                        clau_privada = ObteClauUsuari();
                        if (clau_privada == "")
                        {
                            return ResultatExecucio.FaltaClau;
                        }
                        else
                        {
                            if (!signador.CarregaCertificatArxiu(certificat, clau_privada))
                            {
                                return ResultatExecucio.FaltaClau;
                            }                            
                        }
                        break;

                    case Metode.HashCertificat:
                        if (!signador.CarregaCertificatMagazem(certificat))
                        {
                            return ResultatExecucio.FaltaClau;
                        }
                        break;

                    case Metode.SeleccioUsuari:
                        // The selected thumbprint replaces the certificat field, so later readers
                        // of Certificat see it.
                        certificat = SeleccionaCertificat();
                        if (!signador.CarregaCertificatMagazem(certificat))
                        {
                            return ResultatExecucio.FaltaClau;
                        }
                        break;

                    default:
                        return ResultatExecucio.FaltaClau;
                }

                signador.SignaDocument(documentOrigen, documentDesti);

            }
            catch (Exception e)
            {
                ultimError = e.Message;
                return ResultatExecucio.Excepcio;
            }


            return ResultatExecucio.Correcte;
        }

    }
}
