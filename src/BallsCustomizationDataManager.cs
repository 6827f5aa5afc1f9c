using Soccer.Ball;

public class BallsCustomizationDataManager : Manager<BallsCustomizationDataManager>
{
    public BallGraphics[] playerBalls;
    public BallGraphics[] opponentBalls;

    public bool EquipPlayerBall(int ballId)
    {
        return Equip(playerBalls, ballId);
    }

    public bool EquipOpponentBall(int ballId)
    {
        return Equip(opponentBalls, ballId);
    }

    bool Equip(BallGraphics[] balls, int ballId)
    {
        BallObj ball = Manager<BallsManager>.Get().GetBall(ballId);
        if (ball == null || ball.BallData == null)
            return false;

        BallCustomizationModelSO model = Manager<CharacterCustomizationManager>.Get().getBallCustomizationModelFallBack(ball.BallData);
        if (model == null)
            return false;

        if (balls != null)
        {
            foreach (BallGraphics graphics in balls)
            {
                if (graphics != null)
                    graphics.updateBallGraphics(model);
            }
        }
        return true;
    }
}
