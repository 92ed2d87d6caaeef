using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FirmadorFacturae
{
    public class ProvesFirmador
    {
        private static readonly string carpeta = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string arxiuCertificat = Path.Combine(carpeta, "prova.pfx");
        private const string CLAU = "prova";

        private static string CreaFactura()
        {
            string arxiu = Path.GetTempFileName();
            File.WriteAllText(arxiu, "<Facturae>\n  <Importe>100</Importe>\n</Facturae>\n");
            return arxiu;
        }

        // Runs the action on the dialog of type T once the modal loop of ShowDialog has shown it.
        private static void QuanObert<T>(Action<T> accio) where T : Form
        {
            Timer rellotge = new Timer();
            rellotge.Interval = 100;
            rellotge.Tick += (s, e) =>
            {
                T dialeg = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (dialeg != null)
                {
                    rellotge.Stop();
                    accio(dialeg);
                }
            };
            rellotge.Start();
        }

        private static int Executa(string parametres)
        {
            Process proces = Process.Start(new ProcessStartInfo("mono",
                string.Format("\"{0}\" {1}", Path.Combine(carpeta, "FirmadorFacturae.exe"), parametres)) { UseShellExecute = false });
            Assert.True(proces.WaitForExit(60000));
            return proces.ExitCode;
        }

        private static void ComprovaSignatura(string arxiu)
        {
            XmlDocument document = new XmlDocument();
            document.PreserveWhitespace = true;
            document.Load(arxiu);
            SignedXml signatura = new SignedXml(document);
            signatura.LoadXml((XmlElement)document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            Assert.True(signatura.CheckSignature());
        }

        [Fact]
        public void SignadorSignaAmbArxiuIRefusaClauDolenta()
        {
            string factura = CreaFactura();
            Signador signador = new Signador();

            Assert.False(signador.CarregaCertificatArxiu(arxiuCertificat, "dolenta"));
            Assert.False(signador.CarregaCertificatArxiu(factura + ".no", CLAU));
            Assert.True(signador.CarregaCertificatArxiu(arxiuCertificat, CLAU));
            signador.SignaDocument(factura, factura);
            ComprovaSignatura(factura);
        }

        [Theory]
        [InlineData("desti=x.xml", 2)]
        [InlineData("origen=x.xml metode=arxiu", 3)]
        [InlineData("origen=x.xml desconegut=1", 1)]
        public void ParametresIncorrectesDonenElSeuCodi(string parametres, int codi)
        {
            Assert.Equal(codi, Executa(parametres));
        }

        [Fact]
        public void ClauDeCridaDolentaNoSignaRes()
        {
            string factura = CreaFactura();
            string desti = factura + ".signat";

            int codi = Executa(string.Format("origen={0} desti={1} metode=arxiu certificat={2} claucert={3} gui=S msgsup=Firmando msginf=Espere cseg=dolenta",
                factura, desti, arxiuCertificat, CLAU));

            Assert.Equal((int)ProcessadorParametres.ResultatExecucio.CridaInvalida, codi);
            Assert.False(File.Exists(desti));
        }

        [Fact]
        public void ObteClauUsuariDemanaLaClau()
        {
            ProcessadorParametres processador = new ProcessadorParametres();

            QuanObert<FormDemanaClau>(dialeg =>
            {
                dialeg.Clau = CLAU;
                dialeg.AcceptButton.PerformClick();
            });
            string clau = processador.ObteClauUsuari();
            Assert.Equal(CLAU, clau);
            Assert.True(new Signador().CarregaCertificatArxiu(arxiuCertificat, clau));

            QuanObert<FormDemanaClau>(dialeg => dialeg.CancelButton.PerformClick());
            Assert.Equal("", processador.ObteClauUsuari());
        }

        [Fact]
        public void SeleccionaCertificatDelMagatzem()
        {
            string hash = new X509Certificate2(arxiuCertificat, CLAU).Thumbprint;
            Process.Start("certmgr", string.Format("-add -c -p {0} My \"{1}\"", CLAU, arxiuCertificat)).WaitForExit();
            ProcessadorParametres processador = new ProcessadorParametres();

            QuanObert<FormEscullCertificat>(dialeg =>
            {
                ListView llista = dialeg.Controls.OfType<ListView>().Single();
                llista.Items.Cast<ListViewItem>().First(fila => fila.Text == "Prova Firmador").Selected = true;
                dialeg.AcceptButton.PerformClick();
            });
            Assert.Equal(hash, processador.SeleccionaCertificat());

            string factura = CreaFactura();
            Signador signador = new Signador();
            Assert.False(signador.CarregaCertificatMagazem(""));
            Assert.True(signador.CarregaCertificatMagazem(hash));
            signador.SignaDocument(factura, factura);
            ComprovaSignatura(factura);
        }
    }
}
