/*
 * Dialog that gathers the initial parameters of a registration. Each control is exposed through a
 * typed property that reads or writes it directly: the caller sets the properties, shows the
 * dialog, and reads them back after it closes. The numeric rows get their range from
 * FormUtil.Numero, and the enum rows use ComboEnum. DefaultFdrc can then fill the professional's
 * contact fields from a saved data file, touching only the fields that are still empty.
 */
using System;
using System.Windows.Forms;
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Parametros iniciales del formulario: tipo de registro, bloques y niveles, modos y los datos
    /// del profesional y del tramite.
    /// </summary>
    public class FrmInicial : Form
    {
        /// <summary>
        /// These public fields give direct access to the controls; the properties below are typed
        /// views over the same controls.
        /// </summary>
        public ComboEnum<TipoRegistroPredio> CmbTipoRegistro;
        public NumericUpDown NumBloques;
        public NumericUpDown NumPisos;
        public NumericUpDown NumSotanos;
        public ComboEnum<TipoModoPH> CmbModoPH;
        public ComboEnum<ModoProrrateoMPH> CmbProrrateo;
        public ComboEnum<ModoEdicionSupBloques> CmbEditarSupBloques;
        public TextBox TxtProfesional;
        public TextBox TxtNroRegistro;
        public TextBox TxtTelefono;
        public TextBox TxtEMail;
        public DateTimePicker DtpFechaRegistro;
        public TextBox TxtSolicitante;
        public TextBox TxtNumeroSitram;
        public TextBox TxtIdLevantamiento;
        public TextBox TxtSupervisor;
        public CheckBox ChkActualizarCapas;
        public Button btnAceptar;
        public Button btnCancelar;

        public FrmInicial()
        {
            TableLayoutPanel t = FormUtil.Dialogo(this, "Parametros Iniciales", out btnAceptar, out btnCancelar);
            CmbTipoRegistro = FormUtil.Fila(t, "Tipo de registro:", new ComboEnum<TipoRegistroPredio>());
            NumBloques = FormUtil.Fila(t, "Numero de bloques:", FormUtil.Numero(0, 999));
            NumPisos = FormUtil.Fila(t, "Numero de pisos:", FormUtil.Numero(0, 999));
            NumSotanos = FormUtil.Fila(t, "Numero de sotanos:", FormUtil.Numero(0, 999));
            CmbModoPH = FormUtil.Fila(t, "Modo PH:", new ComboEnum<TipoModoPH>());
            CmbProrrateo = FormUtil.Fila(t, "Prorrateo:", new ComboEnum<ModoProrrateoMPH>());
            CmbEditarSupBloques = FormUtil.Fila(t, "Superficie de bloques:", new ComboEnum<ModoEdicionSupBloques>());
            TxtProfesional = FormUtil.Fila(t, "Profesional responsable:", FormUtil.Texto(false, false));
            TxtNroRegistro = FormUtil.Fila(t, "Nro. registro profesional:", FormUtil.Texto(false, false));
            TxtTelefono = FormUtil.Fila(t, "Telefono:", FormUtil.Texto(false, false));
            TxtEMail = FormUtil.Fila(t, "E-Mail:", FormUtil.Texto(false, false));
            DtpFechaRegistro = FormUtil.Fila(t, "Fecha de registro:", new DateTimePicker());
            TxtSolicitante = FormUtil.Fila(t, "Solicitante:", FormUtil.Texto(false, false));
            TxtNumeroSitram = FormUtil.Fila(t, "Numero SITRAM:", FormUtil.Texto(false, false));
            TxtIdLevantamiento = FormUtil.Fila(t, "Id. levantamiento:", FormUtil.Texto(false, false));
            TxtSupervisor = FormUtil.Fila(t, "Supervisor:", FormUtil.Texto(false, false));
            ChkActualizarCapas = FormUtil.Fila(t, null, new CheckBox());
            ChkActualizarCapas.Text = "Crear las capas iniciales";
            ChkActualizarCapas.AutoSize = true;
            // Creating the initial layers is on by default. ActualizarCapas has no setter, so only
            // the user can turn this option off.
            ChkActualizarCapas.Checked = true;
        }

        public TipoRegistroPredio TipoRegistro
        {
            get { return CmbTipoRegistro.Valor; }
            set { CmbTipoRegistro.Valor = value; }
        }

        public int NumeroBloques
        {
            // The cast truncates any fraction of the decimal value.
            get { return (int)NumBloques.Value; }
            // A value outside the range set by FormUtil.Numero makes NumericUpDown throw
            // ArgumentOutOfRangeException.
            set { NumBloques.Value = value; }
        }

        public int Pisos
        {
            get { return (int)NumPisos.Value; }
            set { NumPisos.Value = value; }
        }

        public int Sotanos
        {
            get { return (int)NumSotanos.Value; }
            set { NumSotanos.Value = value; }
        }

        public TipoModoPH ModoPH
        {
            get { return CmbModoPH.Valor; }
            set { CmbModoPH.Valor = value; }
        }

        public ModoProrrateoMPH Prorrateo
        {
            get { return CmbProrrateo.Valor; }
            set { CmbProrrateo.Valor = value; }
        }

        public ModoEdicionSupBloques EditarSupBloques
        {
            get { return CmbEditarSupBloques.Valor; }
            set { CmbEditarSupBloques.Valor = value; }
        }

        public string PropesionalResponsable
        {
            get { return TxtProfesional.Text; }
            set { TxtProfesional.Text = value; }
        }

        public string NroRegistroProfesional
        {
            get { return TxtNroRegistro.Text; }
            set { TxtNroRegistro.Text = value; }
        }

        public string Telefono
        {
            get { return TxtTelefono.Text; }
            set { TxtTelefono.Text = value; }
        }

        public string EMail
        {
            get { return TxtEMail.Text; }
            set { TxtEMail.Text = value; }
        }

        public DateTime FechaDeRegistro
        {
            get { return DtpFechaRegistro.Value; }
            // DateTimePicker throws for a date outside its MinDate and MaxDate.
            set { DtpFechaRegistro.Value = value; }
        }

        public void SetSolcitante(string solicitante)
        {
            // The text is stored as given; only GetSolicitanteString trims it.
            TxtSolicitante.Text = solicitante;
        }

        public string GetSolicitanteString()
        {
            // Surrounding spaces are removed, so "  ABC " is returned as "ABC".
            return TxtSolicitante.Text.Trim();
        }

        public string NumeroSitram
        {
            get { return TxtNumeroSitram.Text; }
            set { TxtNumeroSitram.Text = value; }
        }

        public string IdLevantamiento
        {
            get { return TxtIdLevantamiento.Text; }
            set { TxtIdLevantamiento.Text = value; }
        }

        public string Supervisor
        {
            get { return TxtSupervisor.Text; }
            set { TxtSupervisor.Text = value; }
        }

        public bool ActualizarCapas
        {
            get { return ChkActualizarCapas.Checked; }
        }

        /// <summary>
        /// Archivo de datos por defecto del usuario (o null): los datos del profesional que
        /// guarda llenan los campos que siguen vacios.
        /// </summary>
        public string DefaultFdrc
        {
            set
            {
                // A null path leaves every field unchanged.
                if (value == null) return;
                InitParams ip = new InitParams();
                // The saved record is loaded and copied into a fresh InitParams. Only the five
                // professional fields below are taken from it; the type, counts, modes, date,
                // applicant, SITRAM number and survey id are left unchanged.
                InitParams.UpdateInitParamsFromPredio(ip, PredioCatastro.FromFile(value));
                // Each field is filled only if it is empty. Assigning DefaultFdrc after the caller
                // has set these properties keeps the caller's values, while setters called
                // afterwards overwrite what was filled here.
                LlenarVacio(TxtProfesional, ip.ProfesionalResponsable);
                LlenarVacio(TxtNroRegistro, ip.NroRegistroProfesional);
                LlenarVacio(TxtTelefono, ip.Telefono);
                LlenarVacio(TxtEMail, ip.EMail);
                LlenarVacio(TxtSupervisor, ip.Supervisor);
            }
        }

        private static void LlenarVacio(TextBox txt, string valor)
        {
            // Text made only of whitespace counts as empty and is replaced. A null value from the
            // file leaves the field untouched.
            if (txt.Text.Trim().Length == 0 && valor != null) txt.Text = valor;
        }
    }
}
