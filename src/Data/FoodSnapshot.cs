/*
 * Pairs one player food entry with its icon and a visibility flag.
 */
using UnityEngine;

namespace ZalraRo.Data;

internal struct FoodSnapshot
{
    public global::Player.Food Food;
    public Sprite? Icon;
    public bool Visible;
}
