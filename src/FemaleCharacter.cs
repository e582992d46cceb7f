/// <summary>
/// Adds nothing to Character; its type marks the female reporter in typed fields.
/// </summary>
public class FemaleCharacter : Character
{
}
