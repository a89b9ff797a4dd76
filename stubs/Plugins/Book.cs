// Stand-in for the page-flip book plug-in: holds the pages the game gives it.
using UnityEngine;

public class Book : MonoBehaviour
{
    public Sprite[] bookPages = new Sprite[0];
}
