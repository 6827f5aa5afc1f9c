public class match_start
{
}

public class match_end
{
}

public class shot
{
}

public class stat_upgrade
{
}

public class ball_upgrade
{
}

public class invite
{
}
