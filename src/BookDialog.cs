/*
 * On the load button, fills the book with one icon per model, loaded from Resources by source file
 * name in the order of the models list, then shows the book.
 */
using System.Collections.Generic;
using UnityEngine;

public class BookDialog : MonoBehaviour
{
    public Book book;

    public void OnLoadButtonClicked()
    {
        List<Sprite> list = new List<Sprite>();
        foreach (ModelsManager.Model model in ModelsManager.GetInstance().GetModelsList())
        {
            list.Add(Resources.Load<Sprite>("VoxModels/Icons/" + model.srcFileName));
        }
        book.bookPages = list.ToArray();
        book.gameObject.SetActive(true);
    }

    void Update()
    {
    }
}
