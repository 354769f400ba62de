using System.Windows.Forms;

namespace Ecologic
{
    partial class Principal
    {
        /// <summary>
        ///  Variabila designer necesara.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Curata toate resursele utilizate.
        /// </summary>
        /// <param name="disposing">true daca resursele gestionate trebuie eliminate, false altfel.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Cod generat de Windows Form Designer

        /// <summary>
        ///  Metoda necesara pentru suportul designer-ului - nu modificati
        ///  continutul acestei metode cu editorul de cod.
        /// </summary>
        private void InitializeComponent()
        {
            this.bEco = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // bEco
            // 
            this.bEco.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.bEco.Location = new System.Drawing.Point(106, 20);
            this.bEco.Name = "bEco";
            this.bEco.Size = new System.Drawing.Size(408, 63);
            this.bEco.TabIndex = 0;
            this.bEco.Text = "Descarcare date server (clienti, facturi, incasari) ";
            this.bEco.UseVisualStyleBackColor = true;
            this.bEco.Click += new System.EventHandler(this.BEco_Click);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(44, 105);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(539, 11);
            this.progressBar.TabIndex = 1;
            // 
            // Principal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(630, 147);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.bEco);
            this.Name = "Principal";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Actualizare";
            this.Load += new System.EventHandler(this.Principal_Load);
            this.ResumeLayout(false);
        }

        #endregion

        private Button bEco;
        private ProgressBar progressBar;
    }
}
