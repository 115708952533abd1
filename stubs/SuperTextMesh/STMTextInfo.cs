// Stand-in for Super Text Mesh's STMTextInfo: which character of the laid-out text an event fired at.
public class STMTextInfo
{
    public int index;
    public char character;

    public STMTextInfo(int index, char character)
    {
        this.index = index;
        this.character = character;
    }
}
