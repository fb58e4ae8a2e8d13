/*
 * Starts the program by running the main StatusBoardUI window.
 */
using System;
using System.Windows.Forms;

namespace StatusBoard
{
  static class Program
  {
    [STAThread]
    static void Main()
    {
      Application.Run(new StatusBoardUI());
    }
  }
}
