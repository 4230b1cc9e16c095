using System.Collections;    

namespace H
{
    public class StoppingWalls
    {
        ArrayList alWalls = new ArrayList();
        int iCurrentStartPosition = 0;  //This decides where to start the IsOutsideWalls checks.  
                                        //It is nice to be able to start somewhere other than the beginning and to loop back.
                                        //In short, the walls that succeed look like they should be checked first.  
                                        //It usually results in doing a whole lot less work.

        public StoppingWalls()  //Constructor.
        {
        }

        public int GetWallCount()
        {
            return alWalls.Count;
        }

        public void AddWall(ArrayList al)  //Add a check wall, pass it an arraylist of parameters.  It extracts the CurrentValue from each parameter
        {
            //Loop thru the parameters in the arraylist.  Extract the iCurrentValue from each parameter 
            
            ArrayList alWall = new ArrayList();
            short shValue;
            foreach (Parameter par in al)
            {
                shValue = par.iCurrentValue;
                // Stored boxed as short; IsOutsideWall unboxes with (short), so both lists must
                // hold shorts.
                alWall.Add(shValue);
            }
            // A snapshot of the values now, so later changes to the parameters do not move this
            // wall.
            alWalls.Add(alWall);
        }

        /// <summary>
        /// Returns true only if the coordinate lies outside every stored wall.
        /// </summary>
        public bool IsOutsideWalls(ArrayList al)  //al is a parameterarray.  Create an array of iCurrentValues.  
        {                                         //Then loop thru the walls until you find one that your coordinate does not lie outside of
            bool bIsInBounds = true;
            int iWallCount = alWalls.Count;
            // With no walls, every coordinate counts as outside.
            if (iWallCount == 0)
                bIsInBounds = true;
            else
            {
                ArrayList alCoordinate = new ArrayList();  //What we'll be checking against.  
                short shValue;
                foreach (Parameter par in al)  //Load up the coordinates from the parameters
                {
                    shValue = par.iCurrentValue;
                    alCoordinate.Add(shValue);
                }

                // Starts at the wall that last contained a coordinate. Walls are only ever added,
                // so the saved index stays in range.
                for (int i = iCurrentStartPosition; i < iWallCount; i++)
                {
                    if (!IsOutsideWall(alCoordinate, (ArrayList)alWalls[i]))
                    {
                        // Remembers the containing wall so the next call tries it first.
                        iCurrentStartPosition = i;
                        bIsInBounds = false;
                        break;
                    }
                }

                // Wraps around to check the walls before the start position, so every wall is
                // checked exactly once.
                if (bIsInBounds)
                    for (int i = 0; i < iCurrentStartPosition; i++)
                    {
                        if (!IsOutsideWall(alCoordinate, (ArrayList)alWalls[i]))
                        {
                            iCurrentStartPosition = i;
                            bIsInBounds = false;
                            break;
                        }
                    }
            }//else
            return bIsInBounds;
        }

        /// <summary>
        /// Returns true when any single setting exceeds this wall's value. An empty coordinate is
        /// never outside.
        /// </summary>
        public bool IsOutsideWall(ArrayList alCoordinate, ArrayList alWall)
        {
            bool bIsOutsideWall = false;

            for (int i = 0; i < alCoordinate.Count; i++)            
            {
                // Strictly greater, so a value equal to the wall's counts as inside. With wall
                // (3,5), coordinate (3,6) is outside and (3,5) is not. The wall needs at least as
                // many entries as the coordinate.
                if ((short)(alCoordinate[i]) > (short)(alWall[i])) //If any one parameter is out of bounds, kick out
                {
                    bIsOutsideWall = true;
                    break;
                }
            }

            return bIsOutsideWall;
        }
    }
}
