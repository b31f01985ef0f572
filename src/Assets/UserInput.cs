public class UserInput {

	// Screen point of the tap.
	public float x, y;
}
