/*
 * Windows Forms window that runs the certificate flow in three steps. Querying logs in with the
 * user and key boxes, keeps the returned token and binds the requests for the typed email to the
 * combo box. Generating copies the chosen request into a CertificadoBase, builds its CSR and sends
 * it with that token, then reloads the installed-certificate list. Exporting opens a modal
 * FrmExportadorCertificado for the chosen installed certificate. The token field is the only state
 * shared between handlers. The combo box is filled only by a query, so generating without one
 * stops at the selection check. Each handler shows failures in a message box instead of letting
 * them escape.
 */
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using GeneradorCertificadoLocal.Nucleo.Interfaces;
using GeneradorCertificadoLocal.Nucleo.Modelos;

namespace GeneradorCertifidadoLocal.Fachada
{
    public class FrmGeneradorCertificado : Form
    {
        private readonly IServicioIdentificacion servicioIdentificacion;
        private readonly IServicioSolicitudCreacionCertificado servicioSolicitudes;
        private readonly IGeneradorCertificado generadorCertificado;
        private readonly IRecuperadorCertificados recuperadorCertificados;
        /// <summary>
        /// Set only after a successful login in the query handler. If a later login throws, the
        /// assignment is skipped and the earlier token stays.
        /// </summary>
        private string token = "";
        private IContainer components;
        private Label lblTitulo;
        private Label lblUsuario;
        private Label lblClave;
        private Label lblCorreo;
        private Label lblSolicitud;
        private Label lblCertificados;
        private TextBox txtUsuario;
        private TextBox txtClave;
        private TextBox txtCorreo;
        private Button btnConsultarSolicitudes;
        private ComboBox cmbSolicitudes;
        private Button btnGenerarCertificado;
        private ListBox listCertificados;
        private Button btnExportarCertificado;

        public FrmGeneradorCertificado(IServicioIdentificacion servicioIdentificacion, IServicioSolicitudCreacionCertificado servicioSolicitudes,
            IGeneradorCertificado generadorCertificado, IRecuperadorCertificados recuperadorCertificados)
        {
            this.servicioIdentificacion = servicioIdentificacion;
            this.servicioSolicitudes = servicioSolicitudes;
            this.generadorCertificado = generadorCertificado;
            this.recuperadorCertificados = recuperadorCertificados;
            InitializeComponent();
        }

        /// <summary>
        /// This async void handler must not leak exceptions, so everything runs inside the try. The
        /// token is awaited first because the request query needs it.
        /// </summary>
        private async void btnConsultarSolicitudes_Click(object sender, EventArgs e)
        {
            try
            {
                token = await servicioIdentificacion.ObtenerTokenAsync(new Credencial { Usuario = txtUsuario.Text, Clave = txtClave.Text });
                IEnumerable<SelectorUsuario> solicitudes = await servicioSolicitudes.ObtenerSolicitudes(txtCorreo.Text, token);
                // ToList materializes the sequence because ComboBox.DataSource accepts only an
                // IList or IListSource. Each item then shows its Selector text, per DisplayMember.
                cmbSolicitudes.DataSource = solicitudes.ToList();
            }
            catch (Exception ex)
            {
                string titulo = "Error al consultar solicitudes";
                MessageBoxButtons botones = MessageBoxButtons.OK;
                MessageBox.Show(ex.Message, titulo, botones);
            }
        }

        /// <summary>
        /// Requires a prior query, since both the request list and the token come from it.
        /// </summary>
        private async void btnGenerarCertificado_Click(object sender, EventArgs e)
        {
            try
            {
                // Covers both an empty combo box (no query yet) and no selection. The throw lands
                // in the catch, so the message appears in the same error box.
                if (cmbSolicitudes.SelectedItem is not SelectorUsuario seleccion)
                {
                    throw new Exception("Debe consultar y seleccionar una solicitud");
                }
                SolicitudCreacionCertificado solicitud = seleccion.Solicitud;
                // Field-by-field copy from the request; EstadoDireccion maps to Estado. Csr stays
                // empty here and is filled next.
                CertificadoBase datos = new()
                {
                    UsuarioFinal = solicitud.UsuarioFinal,
                    NombreComun = solicitud.NombreComun,
                    Organizacion = solicitud.Organizacion,
                    Calle = solicitud.Calle,
                    Localidad = solicitud.Localidad,
                    Estado = solicitud.EstadoDireccion,
                    Nombre = solicitud.Nombre,
                    Apellido = solicitud.Apellido,
                    OrganizacionId = solicitud.OrganizacionId,
                    Correo = solicitud.Correo,
                    Pais = solicitud.Pais,
                    DuracionCertificado = solicitud.DuracionCertificado,
                    SerialNumber = solicitud.SerialNumber,
                    Cargo = solicitud.Cargo,
                    Area = solicitud.Area,
                    Descripcion = solicitud.Descripcion
                };
                // Must run before CrearCertificado, which sends datos with the CSR. A request
                // without NombreComun fails here with the generator's message.
                datos.Csr = generadorCertificado.GenerarCSR(datos);
                await generadorCertificado.CrearCertificado(datos, token);
                string titulo = "Notificación";
                MessageBoxButtons botones = MessageBoxButtons.OK;
                MessageBox.Show("Certificado generado e instalado satisfactoriamente", titulo, botones);
                // Refreshes the list so the new certificate appears. A listing failure shows its
                // own box after the success notice.
                CargarCertificados();
            }
            catch (Exception ex)
            {
                string titulo = "Error al generar certificado";
                MessageBoxButtons botones = MessageBoxButtons.OK;
                MessageBox.Show(ex.Message, titulo, botones);
            }
        }

        private void btnExportarCertificado_Click(object sender, EventArgs e)
        {
            // A null selection, or an item that is not an X509Certificate2, shows the notice and
            // does nothing else.
            if (listCertificados.SelectedItem is not X509Certificate2 certificado)
            {
                MessageBox.Show("Debe seleccionar un certificado instalado", "Notificación", MessageBoxButtons.OK);
                return;
            }
            using FrmExportadorCertificado exportador = new() { Certificado = certificado };
            exportador.ShowDialog(this);
        }

        private void CargarCertificados()
        {
            try
            {
                // If Obtener or the cast throws, DataSource is never reassigned, so the previous
                // list stays visible.
                listCertificados.DataSource = recuperadorCertificados.Obtener().Cast<X509Certificate2>().ToList();
            }
            catch (Exception ex)
            {
                string titulo = "Error al recuperar certificados";
                MessageBoxButtons botones = MessageBoxButtons.OK;
                MessageBox.Show(ex.Message, titulo, botones);
            }
        }

        /// <summary>
        /// Fills the installed list once, when the window first loads.
        /// </summary>
        private void FrmGeneradorCertificado_Load(object sender, EventArgs e)
        {
            CargarCertificados();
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
        /// Builds and places every control, wires the three Click handlers and Load, and makes the
        /// request combo pick-only. The key box is masked. SuspendLayout and ResumeLayout batch the
        /// layout work.
        /// </summary>
        private void InitializeComponent()
        {
            lblTitulo = new Label();
            lblUsuario = new Label();
            lblClave = new Label();
            lblCorreo = new Label();
            lblSolicitud = new Label();
            lblCertificados = new Label();
            txtUsuario = new TextBox();
            txtClave = new TextBox();
            txtCorreo = new TextBox();
            btnConsultarSolicitudes = new Button();
            cmbSolicitudes = new ComboBox();
            btnGenerarCertificado = new Button();
            listCertificados = new ListBox();
            btnExportarCertificado = new Button();
            SuspendLayout();
            // 
            // lblTitulo
            // 
            lblTitulo.AutoSize = true;
            lblTitulo.Font = new Font("Segoe UI", 12F, FontStyle.Bold, GraphicsUnit.Point);
            lblTitulo.ForeColor = Color.FromArgb(207, 46, 46);
            lblTitulo.Location = new Point(150, 12);
            lblTitulo.Name = "lblTitulo";
            lblTitulo.Text = "Generador de certificados locales";
            // 
            // lblUsuario, lblClave, lblCorreo, lblSolicitud, lblCertificados
            // 
            lblUsuario.AutoSize = true;
            lblUsuario.Location = new Point(20, 60);
            lblUsuario.Text = "Usuario";
            lblClave.AutoSize = true;
            lblClave.Location = new Point(20, 95);
            lblClave.Text = "Clave";
            lblCorreo.AutoSize = true;
            lblCorreo.Location = new Point(20, 130);
            lblCorreo.Text = "Correo";
            lblSolicitud.AutoSize = true;
            lblSolicitud.Location = new Point(20, 175);
            lblSolicitud.Text = "Solicitud";
            lblCertificados.AutoSize = true;
            lblCertificados.Location = new Point(20, 220);
            lblCertificados.Text = "Certificados instalados";
            // 
            // txtUsuario
            // 
            txtUsuario.Location = new Point(130, 57);
            txtUsuario.Name = "txtUsuario";
            txtUsuario.Size = new Size(260, 27);
            txtUsuario.TabIndex = 0;
            // 
            // txtClave
            // 
            txtClave.Location = new Point(130, 92);
            txtClave.Name = "txtClave";
            txtClave.PasswordChar = '*';
            txtClave.Size = new Size(260, 27);
            txtClave.TabIndex = 1;
            // 
            // txtCorreo
            // 
            txtCorreo.Location = new Point(130, 127);
            txtCorreo.Name = "txtCorreo";
            txtCorreo.Size = new Size(260, 27);
            txtCorreo.TabIndex = 2;
            // 
            // btnConsultarSolicitudes
            // 
            btnConsultarSolicitudes.Location = new Point(400, 125);
            btnConsultarSolicitudes.Name = "btnConsultarSolicitudes";
            btnConsultarSolicitudes.Size = new Size(180, 30);
            btnConsultarSolicitudes.TabIndex = 3;
            btnConsultarSolicitudes.Text = "Consultar solicitudes";
            btnConsultarSolicitudes.Click += btnConsultarSolicitudes_Click;
            // 
            // cmbSolicitudes
            // 
            cmbSolicitudes.DisplayMember = "Selector";
            cmbSolicitudes.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbSolicitudes.Location = new Point(130, 172);
            cmbSolicitudes.Name = "cmbSolicitudes";
            cmbSolicitudes.Size = new Size(260, 28);
            cmbSolicitudes.TabIndex = 4;
            // 
            // btnGenerarCertificado
            // 
            btnGenerarCertificado.Location = new Point(400, 170);
            btnGenerarCertificado.Name = "btnGenerarCertificado";
            btnGenerarCertificado.Size = new Size(180, 30);
            btnGenerarCertificado.TabIndex = 5;
            btnGenerarCertificado.Text = "Generar certificado";
            btnGenerarCertificado.Click += btnGenerarCertificado_Click;
            // 
            // listCertificados
            // 
            listCertificados.DisplayMember = "Subject";
            listCertificados.Location = new Point(20, 245);
            listCertificados.Name = "listCertificados";
            listCertificados.Size = new Size(560, 200);
            listCertificados.TabIndex = 6;
            // 
            // btnExportarCertificado
            // 
            btnExportarCertificado.Location = new Point(400, 455);
            btnExportarCertificado.Name = "btnExportarCertificado";
            btnExportarCertificado.Size = new Size(180, 30);
            btnExportarCertificado.TabIndex = 7;
            btnExportarCertificado.Text = "Exportar certificado";
            btnExportarCertificado.Click += btnExportarCertificado_Click;
            // 
            // FrmGeneradorCertificado
            // 
            ClientSize = new Size(600, 500);
            Controls.AddRange(new Control[] { lblTitulo, lblUsuario, lblClave, lblCorreo, lblSolicitud, lblCertificados, txtUsuario, txtClave,
                txtCorreo, btnConsultarSolicitudes, cmbSolicitudes, btnGenerarCertificado, listCertificados, btnExportarCertificado });
            Name = "FrmGeneradorCertificado";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Generador de certificados locales";
            Load += FrmGeneradorCertificado_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
