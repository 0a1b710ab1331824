/*
 * Shows a certificate's subject fields and validity dates in a list, then exports the certificate
 * with its RSA private key to a password-protected PFX file the user picks. The caller sets
 * Certificado before the form is shown. The Load handler turns the certificate into list items.
 * The export button checks the two password boxes, attaches the key to a fresh copy of the
 * certificate, serializes it and passes the bytes to GuardarCertificado, which asks for a path and
 * writes the file. Failures in either step appear in message boxes instead of propagating.
 */
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace GeneradorCertifidadoLocal.Fachada
{
    public class FrmExportadorCertificado : Form
    {
        /// <summary>
        /// Must be set before the form loads, since both the Load handler and the export read it.
        /// </summary>
        public X509Certificate2? Certificado { get; set; }
        private IContainer components;
        private SplitContainer splitContainer1;
        private Label label3;
        private SplitContainer splitContainer2;
        private Button btnExportarCertificado;
        private ListBox listCertificado;
        private TableLayoutPanel tableLayoutPanel1;
        private Label label58;
        private Label label2;
        private TextBox txtClave;
        private TextBox txtClaveConfirmacion;

        public FrmExportadorCertificado()
        {
            InitializeComponent();
        }

        private async void btnExportarCertificado_Click(object sender, EventArgs e)
        {
            try
            {
                string mensaje = "";
                if (string.IsNullOrEmpty(txtClave.Text))
                {
                    mensaje = "Debe escribir la contraseña";
                }
                else if (string.IsNullOrEmpty(txtClaveConfirmacion.Text))
                {
                    mensaje = "Debe confirmar la contraseña";
                }
                else if (!txtClave.Text.Equals(txtClaveConfirmacion.Text))
                {
                    mensaje = "La contraseña y su confirmación no coinciden";
                }
                if (!string.IsNullOrEmpty(mensaje))
                {
                    // Validation failures are thrown so that the catch below shows the message and
                    // the form stays open for correction.
                    throw new Exception(mensaje);
                }
                RSA rsa = Certificado.GetRSAPrivateKey();
                byte[] rawData = Certificado.GetRawCertData();
                // Rebuilding from the raw DER bytes gives a certificate that holds only public
                // data; CopyWithPrivateKey then attaches the key so the PFX export includes it.
                X509Certificate2 certificadoNuevo = new(rawData);
                X509Certificate2 certificado = certificadoNuevo.CopyWithPrivateKey(rsa);
                byte[] pkcs12 = certificado.Export(X509ContentType.Pfx, txtClave.Text);
                bool guardoSatisfactoriamente = await GuardarCertificado(pkcs12);
                if (guardoSatisfactoriamente)
                {
                    string titulo = "Notificación";
                    MessageBoxButtons botones = MessageBoxButtons.OK;
                    MessageBox.Show("Certificado exportado satisfactoriamente", titulo, botones);
                }
                // Reached whether or not a file was written, so cancelling the save dialog still
                // closes the form.
                Close();
            }
            catch (Exception ex)
            {
                string titulo = "Error al exportar certificado";
                MessageBoxButtons botones = MessageBoxButtons.OK;
                MessageBox.Show(ex.Message, titulo, botones);
            }
        }

        private void FrmExportadorCertificado_Load(object sender, EventArgs e)
        {
            // The "d" pattern with es-CO gives a short day/month/year date.
            System.Globalization.DateTimeFormatInfo dtfi = System.Globalization.CultureInfo.CreateSpecificCulture("es-CO").DateTimeFormat;
            string notBefore = Certificado.NotBefore.ToString("d", dtfi);
            string notAfter = Certificado.NotAfter.ToString("d", dtfi);
            string subject = Certificado.Subject;
            string otrosDatos = subject + ",DESDE=" + notBefore;
            string texto = otrosDatos + ",HASTA=" + notAfter;
            // Splits on commas only when an even number of quotes follows, i.e. outside quoted
            // values: CN="Sales, North", O=X becomes two items, CN="Sales, North" and O=X.
            foreach (string item in System.Text.RegularExpressions.Regex.Split(texto, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)").Select(i => i.Trim()))
            {
                listCertificado.Items.Add(item);
            }
        }

        private async Task<bool> GuardarCertificado(byte[] certificado)
        {
            SaveFileDialog saveFileDialog = new()
            {
                Filter = "Pfx Certificado|*.pfx",
                Title = "Guardar el certificado",
                FilterIndex = 0
            };
            try
            {
                // Cancelling the dialog writes nothing and reports false, so no success message is
                // shown.
                if (saveFileDialog.ShowDialog() != DialogResult.OK) return false;
                string nombre = saveFileDialog.FileName;
                if (nombre != "")
                {
                    await File.WriteAllBytesAsync(nombre, certificado);
                    return true;
                }
                else
                {
                    return false;
                }                
            }
            catch (Exception ex)
            {
                string titulo = "Error al guardar certificado";
                MessageBoxButtons botones = MessageBoxButtons.OK;
                MessageBox.Show(ex.Message, titulo, botones);
                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the Load and export Click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            splitContainer1 = new SplitContainer();
            label3 = new Label();
            splitContainer2 = new SplitContainer();
            tableLayoutPanel1 = new TableLayoutPanel();
            label2 = new Label();
            label58 = new Label();
            txtClave = new TextBox();
            txtClaveConfirmacion = new TextBox();
            listCertificado = new ListBox();
            btnExportarCertificado = new Button();
            ((System.ComponentModel.ISupportInitialize)splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)splitContainer2).BeginInit();
            splitContainer2.Panel1.SuspendLayout();
            splitContainer2.Panel2.SuspendLayout();
            splitContainer2.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.IsSplitterFixed = true;
            splitContainer1.Location = new Point(0, 0);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Orientation = Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            splitContainer1.Panel1.BackColor = Color.White;
            splitContainer1.Panel1.Controls.Add(label3);
            // 
            // splitContainer1.Panel2
            // 
            splitContainer1.Panel2.Controls.Add(splitContainer2);
            splitContainer1.Size = new Size(432, 453);
            splitContainer1.SplitterDistance = 46;
            splitContainer1.TabIndex = 0;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Font = new Font("Segoe UI", 12F, FontStyle.Bold, GraphicsUnit.Point);
            label3.ForeColor = Color.FromArgb(207, 46, 46);
            label3.Location = new Point(92, 10);
            label3.Name = "label3";
            label3.Size = new Size(256, 28);
            label3.TabIndex = 1;
            label3.Text = "Exportador de certificado";
            label3.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // splitContainer2
            // 
            splitContainer2.Dock = DockStyle.Fill;
            splitContainer2.IsSplitterFixed = true;
            splitContainer2.Location = new Point(0, 0);
            splitContainer2.Name = "splitContainer2";
            splitContainer2.Orientation = Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            splitContainer2.Panel1.Controls.Add(tableLayoutPanel1);
            splitContainer2.Panel1.Controls.Add(listCertificado);
            // 
            // splitContainer2.Panel2
            // 
            splitContainer2.Panel2.BackColor = Color.FloralWhite;
            splitContainer2.Panel2.Controls.Add(btnExportarCertificado);
            splitContainer2.Size = new Size(432, 403);
            splitContainer2.SplitterDistance = 337;
            splitContainer2.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 3;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45F));
            tableLayoutPanel1.Controls.Add(label2, 0, 2);
            tableLayoutPanel1.Controls.Add(label58, 0, 0);
            tableLayoutPanel1.Controls.Add(txtClave, 2, 0);
            tableLayoutPanel1.Controls.Add(txtClaveConfirmacion, 2, 2);
            tableLayoutPanel1.Location = new Point(25, 233);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 45F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 10F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 45F));
            tableLayoutPanel1.Size = new Size(377, 101);
            tableLayoutPanel1.TabIndex = 1;
            // 
            // label2
            // 
            label2.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            label2.AutoSize = true;
            label2.BackColor = Color.Honeydew;
            label2.Location = new Point(3, 68);
            label2.Name = "label2";
            label2.Size = new Size(163, 20);
            label2.TabIndex = 64;
            label2.Text = "Confirmar Contraseña";
            label2.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // label58
            // 
            label58.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            label58.AutoSize = true;
            label58.BackColor = Color.Honeydew;
            label58.Location = new Point(3, 2);
            label58.Name = "label58";
            label58.Size = new Size(163, 40);
            label58.TabIndex = 60;
            label58.Text = "Contraseña de exportación";
            // 
            // txtClave
            // 
            txtClave.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            txtClave.Location = new Point(209, 9);
            txtClave.Name = "txtClave";
            txtClave.PasswordChar = '*';
            txtClave.Size = new Size(165, 27);
            txtClave.TabIndex = 65;
            // 
            // txtClaveConfirmacion
            // 
            txtClaveConfirmacion.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            txtClaveConfirmacion.Location = new Point(209, 64);
            txtClaveConfirmacion.Name = "txtClaveConfirmacion";
            txtClaveConfirmacion.PasswordChar = '*';
            txtClaveConfirmacion.Size = new Size(165, 27);
            txtClaveConfirmacion.TabIndex = 66;
            // 
            // listCertificado
            // 
            listCertificado.FormattingEnabled = true;
            listCertificado.ItemHeight = 20;
            listCertificado.Location = new Point(25, 13);
            listCertificado.Name = "listCertificado";
            listCertificado.Size = new Size(377, 204);
            listCertificado.TabIndex = 0;
            // 
            // btnExportarCertificado
            // 
            btnExportarCertificado.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            btnExportarCertificado.BackColor = SystemColors.Menu;
            btnExportarCertificado.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Point);
            btnExportarCertificado.ForeColor = Color.FromArgb(0, 0, 192);
            btnExportarCertificado.Location = new Point(114, 13);
            btnExportarCertificado.Name = "btnExportarCertificado";
            btnExportarCertificado.Size = new Size(209, 37);
            btnExportarCertificado.TabIndex = 1;
            btnExportarCertificado.Text = "Exportar Certificado";
            btnExportarCertificado.UseVisualStyleBackColor = false;
            btnExportarCertificado.Click += btnExportarCertificado_Click;
            // 
            // FrmExportadorCertificado
            // 
            AutoScaleDimensions = new SizeF(120F, 120F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(432, 453);
            Controls.Add(splitContainer1);
            Name = "FrmExportadorCertificado";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Exportar certificado a disco local";
            Load += FrmExportadorCertificado_Load;
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel1.PerformLayout();
            splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            splitContainer2.Panel1.ResumeLayout(false);
            splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitContainer2).EndInit();
            splitContainer2.ResumeLayout(false);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
