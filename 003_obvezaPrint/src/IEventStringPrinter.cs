/*
 * Contract for drawing one text string at given coordinates onto a Graphics surface.
 */
using System.Drawing;

namespace obveza.Print
{
    public interface IEventStringPrinter
    {
        void printForEvent(Graphics graphics, float xPos, float yPos, string text);
    }
}
