/*
 * GrassControlPoint stores a GrassGenerator reference. GrassGenerator itself is empty and runs in
 * edit mode.
 */
using UnityEngine;

public class GrassControlPoint : MonoBehaviour
{
	public GrassGenerator parent;
}

[ExecuteInEditMode]
[SelectionBase]
public class GrassGenerator : MonoBehaviour
{
}
