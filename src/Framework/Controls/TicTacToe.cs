using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Tic-tac-toe against the computer: the player clicks a field for X, the computer answers with
    /// O. A won line is shown in green; a click after the end starts a new game.
    /// </summary>
    public class TicTacToe : Control
    {
        private static readonly int[][] Lines =
        {
            new[] { 0, 1, 2 }, new[] { 3, 4, 5 }, new[] { 6, 7, 8 }, new[] { 0, 3, 6 },
            new[] { 1, 4, 7 }, new[] { 2, 5, 8 }, new[] { 0, 4, 8 }, new[] { 2, 4, 6 }
        };

        private readonly TicTacToeElement[] fields = new TicTacToeElement[9];
        private bool gameOver;

        public TicTacToe()
        {
            for (int i = 0; i < fields.Length; i++)
            {
                int index = i;
                fields[i] = new TicTacToeElement();
                fields[i].Click += (sender, e) => Play(index);
            }
            Controls.AddRange(fields);
            Size = new Size(120, 120);
        }

        /// <summary>
        /// "X" or "O" once a player has won, else empty.
        /// </summary>
        public string Winner { get; private set; } = string.Empty;

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i].Bounds = new System.Drawing.Rectangle(i % 3 * ClientSize.Width / 3, i / 3 * ClientSize.Height / 3, ClientSize.Width / 3, ClientSize.Height / 3);
            }
        }

        private void Play(int index)
        {
            if (gameOver)
            {
                NewGame();
                return;
            }
            if (fields[index].Text != string.Empty) return;
            fields[index].Text = "X";
            if (CheckEnd()) return;
            fields[ChooseMove()].Text = "O";
            CheckEnd();
        }

        private void NewGame()
        {
            foreach (TicTacToeElement field in fields)
            {
                field.Text = string.Empty;
                field.BackColor = Color.White;
            }
            Winner = string.Empty;
            gameOver = false;
        }

        /// <summary>
        /// Marks a won line; the game ends with a winner or a full board.
        /// </summary>
        private bool CheckEnd()
        {
            foreach (int[] line in Lines)
            {
                string mark = fields[line[0]].Text;
                if (mark != string.Empty && line.All(i => fields[i].Text == mark))
                {
                    Winner = mark;
                    foreach (int i in line) fields[i].BackColor = Color.LightGreen;
                    gameOver = true;
                }
            }
            gameOver |= fields.All(field => field.Text != string.Empty);
            return gameOver;
        }

        /// <summary>
        /// Wins if it can, else blocks the player, else takes the centre, a corner or any field.
        /// </summary>
        private int ChooseMove()
        {
            foreach (string mark in new[] { "O", "X" })
            {
                foreach (int[] line in Lines)
                {
                    if (line.Count(i => fields[i].Text == mark) == 2 && line.Any(i => fields[i].Text == string.Empty))
                    {
                        return line.First(i => fields[i].Text == string.Empty);
                    }
                }
            }
            return new[] { 4, 0, 2, 6, 8, 1, 3, 5, 7 }.First(i => fields[i].Text == string.Empty);
        }
    }
}
