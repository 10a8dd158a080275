/*
 * Bundles a form's GameObject, index and value array, caching its BaseForm component at
 * construction.
 */
using UnityEngine;

public struct FormState
{
	public GameObject Form;

	public int FormIdx;

	public object[] Vals;

	public BaseForm Component;

	public FormState(GameObject form, int formIdx, object[] vals)
	{
		Form = form;
		FormIdx = formIdx;
		Vals = vals;
		Component = Form.GetComponent<BaseForm>();
	}
}
