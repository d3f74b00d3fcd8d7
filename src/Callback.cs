// A parameterless completion callback (ChooseCarUI hands its base close to AwardCar as one).
public delegate void Callback();
