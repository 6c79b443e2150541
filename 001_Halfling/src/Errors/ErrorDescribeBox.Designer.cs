using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Halfling.Errors
{
    public partial class ErrorDescribeBox : Form
    {
        public static string CaptionString = "Describe the Error";
        public static string ContactString = "If you are willing, please provide your email so that we can contact you for additional info or to inform you of a fix:";
        public static string DescriptionString = "Please describe as best you can the circumstances of the error:";
        public static string OkString = "OK";

        public ErrorDescribeBox()
        {
            InitializeComponent();

            Text = CaptionString;
            contactHeader.Text = ContactString;
            descriptionHeader.Text = DescriptionString;
            okButton.Text = OkString;
        }

        public string ContactText
        {
            get { return contact.Text; }
        }

        public string DescriptionText
        {
            get { return description.Text; }
        }

        private void onOkClicked(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Clean up any resources being used.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.descriptionHeader = new System.Windows.Forms.Label();
            this.description = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.contactHeader = new System.Windows.Forms.Label();
            this.contact = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // descriptionHeader
            // 
            this.descriptionHeader.AutoSize = true;
            this.descriptionHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.descriptionHeader.Location = new System.Drawing.Point(8, 41);
            this.descriptionHeader.Name = "descriptionHeader";
            this.descriptionHeader.Size = new System.Drawing.Size(136, 13);
            this.descriptionHeader.TabIndex = 2;
            this.descriptionHeader.Text = "Please describe the error:";
            // 
            // description
            // 
            this.description.AcceptsReturn = true;
            this.description.Dock = System.Windows.Forms.DockStyle.Fill;
            this.description.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.description.Location = new System.Drawing.Point(8, 54);
            this.description.Multiline = true;
            this.description.Name = "description";
            this.description.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.description.Size = new System.Drawing.Size(464, 178);
            this.description.TabIndex = 6;
            // 
            // okButton
            // 
            this.okButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.okButton.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.okButton.Location = new System.Drawing.Point(8, 232);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(464, 32);
            this.okButton.TabIndex = 7;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = false;
            this.okButton.Click += new System.EventHandler(this.onOkClicked);
            // 
            // contactHeader
            // 
            this.contactHeader.AutoSize = true;
            this.contactHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.contactHeader.Location = new System.Drawing.Point(8, 8);
            this.contactHeader.Name = "contactHeader";
            this.contactHeader.Size = new System.Drawing.Size(98, 13);
            this.contactHeader.TabIndex = 8;
            this.contactHeader.Text = "Your contact info:";
            // 
            // contact
            // 
            this.contact.AcceptsReturn = true;
            this.contact.Dock = System.Windows.Forms.DockStyle.Top;
            this.contact.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.contact.Location = new System.Drawing.Point(8, 21);
            this.contact.Name = "contact";
            this.contact.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.contact.Size = new System.Drawing.Size(464, 20);
            this.contact.TabIndex = 9;
            // 
            // ErrorDescribeBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(480, 272);
            this.ControlBox = false;
            this.Controls.Add(this.description);
            this.Controls.Add(this.descriptionHeader);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.contact);
            this.Controls.Add(this.contactHeader);
            this.Name = "ErrorDescribeBox";
            this.Padding = new System.Windows.Forms.Padding(8);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ErrorDescribeBox";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Label descriptionHeader;
        private TextBox description;
        private Button okButton;
        private Label contactHeader;
        private TextBox contact;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
    }
}
