/*
 * Attaches a VecPiece, fitted from the piece's pixels, to each piece without one in every assembly
 * of the borders it visits. The constructor visits all borders, while Add visits only those whose
 * indices appear in newGroups. Pieces that already have a vector piece are skipped, so repeated
 * calls fit only new pieces.
 */
using System.Collections;

namespace Segmentation
{
    /// <summary>
    /// Vectorizes pieces.
    /// </summary>
    public class Vectorizer
    {
        /// <summary>
        /// Vectorizing borders.
        /// </summary>
        /// <param name="borders"> The borders to vectorize. </param>
        public Vectorizer(Borders borders)
        {

            // Vectorizing borders.
            for (int i = 0; i < borders.borders.Count; i++)
            {
                Border border = (Border)borders.borders[i];

                for (int j = 0; j < border.assemblies.Count; j++)
                {
                    Assembly assembly = (Assembly)border.assemblies[j];

                    for (int k = 0; k < assembly.pieces.Count; k++)
                    {
                        Piece piece = (Piece)assembly.pieces[k];

                        if (piece.vecPiece == null)
                        {
                            // VecPiece reads pixels[0], so a piece with no pixels throws here.
                            VecPiece vecPiece = new VecPiece(piece.pixels);
                            piece.vecPiece = vecPiece;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Vectorizing added groups.
        /// </summary>
        /// <param name="borders"> Borders. </param>
        /// <param name="newGroups"> New groups, whose vector pieces
        /// need to be fixed. </param>
        public void Add(Borders borders, ArrayList newGroups)
        {
            // Vectorizing borders.
            for (int i = 0; i < newGroups.Count; i++)
            {
                // Each newGroups entry is unboxed as an int index into borders.borders; a non-int
                // entry throws InvalidCastException and an out-of-range index throws
                // ArgumentOutOfRangeException.
                Border border = (Border)borders.borders[(int)newGroups[i]];

                for (int j = 0; j < border.assemblies.Count; j++)
                {
                    Assembly assembly = (Assembly)border.assemblies[j];

                    for (int k = 0; k < assembly.pieces.Count; k++)
                    {
                        Piece piece = (Piece)assembly.pieces[k];

                        if (piece.vecPiece == null)
                        {
                            VecPiece vecPiece = new VecPiece(piece.pixels);
                            piece.vecPiece = vecPiece;
                        }
                    }
                }
            }
        }
    }
}
