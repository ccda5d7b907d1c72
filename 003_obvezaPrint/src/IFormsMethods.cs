/*
 * Internal contract that lets a form have its window icon set.
 */
using System.Drawing;

namespace obveza.Print {
    internal interface IFormsMethods {
        void SetIcon(Icon icon);
    }
}
