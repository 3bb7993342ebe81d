// Stand-in for the game's PieceTable: the pieces a build tool can place.
using System.Collections.Generic;
using UnityEngine;

public class PieceTable
{
    public List<GameObject> m_pieces = new List<GameObject>();
}
