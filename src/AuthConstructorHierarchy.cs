/*
 * Holds scene references to the title label, grid and the button, input, label, toggle and conent
 * panels, all set in the inspector.
 */
using UnityEngine;

/// <summary>
/// Для компонентов которые необходимо добавить к основной иерархии amf-объектов
/// </summary>
public class AuthConstructorHierarchy : MonoBehaviour
{
	public UILabel title;
	public UIGrid grid;
	public GameObject buttonPanel;
    public GameObject inputPanel;
	public GameObject labelPanel;
    public GameObject togglePanel;

    public GameObject conentPanel;
}
