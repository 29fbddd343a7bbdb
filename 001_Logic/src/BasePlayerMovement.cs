/*
 * Gives each movement handler one input group in the shared InputManager: subclasses fill it in
 * SetupInputGroup before it is added, and Destroy removes it.
 */
using Lorrevia.Input;

public abstract class BasePlayerMovement
{
	public InputGroup InputGroup { get { return inputGroup; } }
	protected InputGroup inputGroup;

	public BasePlayerMovement()
	{
		CreateInputGroup();
	}

	public void CreateInputGroup()
	{
		if (inputGroup != null)
			InputManager.Instance.RemoveGroup(inputGroup);

		inputGroup = InputManager.Instance.CreateInputGroup();
		SetupInputGroup();
		InputManager.Instance.AddInputGroup(inputGroup);
	}

	protected abstract void SetupInputGroup();

	public virtual void Destroy()
	{
		if (inputGroup != null)
			InputManager.Instance.RemoveGroup(inputGroup);
		inputGroup = null;
	}
}
