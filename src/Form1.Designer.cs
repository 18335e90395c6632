using System.Drawing;
using System.Windows.Forms;

namespace ActualizadorCatalogoQuabetor
{
    partial class Form1
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            btnActualizar = new Button();
            lblFecha = new Label();
            txtBoxLog = new TextBox();
            label1 = new Label();
            SuspendLayout();
            // 
            // btnActualizar
            // 
            btnActualizar.Enabled = false;
            btnActualizar.Location = new Point(42, 126);
            btnActualizar.Name = "btnActualizar";
            btnActualizar.Size = new Size(171, 64);
            btnActualizar.TabIndex = 0;
            btnActualizar.Text = "Actualizar Ahora";
            btnActualizar.UseVisualStyleBackColor = true;
            btnActualizar.Click += btnActualizar_Click;
            // 
            // lblFecha
            // 
            lblFecha.AutoSize = true;
            lblFecha.Font = new Font("Microsoft Sans Serif", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblFecha.Location = new Point(38, 78);
            lblFecha.Name = "lblFecha";
            lblFecha.Size = new Size(198, 20);
            lblFecha.TabIndex = 1;
            lblFecha.Text = "Última actualización: N/A";
            // 
            // txtBoxLog
            // 
            txtBoxLog.AccessibleRole = AccessibleRole.ScrollBar;
            txtBoxLog.Font = new Font("Microsoft Sans Serif", 10.2F, FontStyle.Bold, GraphicsUnit.Point, 0);
            txtBoxLog.Location = new Point(41, 213);
            txtBoxLog.Multiline = true;
            txtBoxLog.Name = "txtBoxLog";
            txtBoxLog.ReadOnly = true;
            txtBoxLog.ScrollBars = ScrollBars.Vertical;
            txtBoxLog.Size = new Size(445, 278);
            txtBoxLog.TabIndex = 2;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label1.Location = new Point(36, 23);
            label1.Name = "label1";
            label1.Size = new Size(392, 25);
            label1.TabIndex = 3;
            label1.Text = "ACTUALIZADOR CATALOGO QUABETOR";
            // 
            // Form1
            // 
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(540, 512);
            Controls.Add(label1);
            Controls.Add(txtBoxLog);
            Controls.Add(lblFecha);
            Controls.Add(btnActualizar);
            Name = "Form1";
            Text = "Actualizador Catalogo Quabetor";
            Load += Form1_Load;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Button btnActualizar;
        private Label lblFecha;
        private TextBox txtBoxLog;
        private Label label1;
        private bool modoPrueba = false;
    }
}
