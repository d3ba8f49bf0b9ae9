/// <summary>
/// A selectable icon in a lister, which highlights the chosen one and dims the others.
/// </summary>
public interface IIcon
{
    void SelectedFeedback(bool selected);
}
