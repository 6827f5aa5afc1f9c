public class CareerDecorationData
{
}
