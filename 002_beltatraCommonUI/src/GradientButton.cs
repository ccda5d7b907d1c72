/*
 * A Button that starts with the flat style and owns a designer component container, which it
 * releases when it is disposed.
 */
namespace beltatra.Common.UI.ExtendedControls {
    using System.Windows.Forms;

    //--------------------------------------------------------------------------

    public class GradientButton : Button {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;


        //----------------------------------------------------------------------
        // PROTECTED
        //----------------------------------------------------------------------

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // The owned components are released only on an explicit dispose (disposing is true)
            // and only if the container was created.
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        //----------------------------------------------------------------------
        // PRIVATE
        //----------------------------------------------------------------------

        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }


        //----------------------------------------------------------------------
        // PUBLIC
        //----------------------------------------------------------------------

        public GradientButton() {
            // Creates the component container that Dispose later releases.
            InitializeComponent();

            // The flat style replaces the system-drawn three-dimensional button look.
            FlatStyle = FlatStyle.Flat;
        }
    }
}
