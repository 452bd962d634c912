using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[System.Serializable]
public class RecipeCollection
{
    public string collectionName;
    public List<Recipe> recipes;

    public RecipeCollection()
    {
        collectionName = string.Empty;
        recipes = new List<Recipe>();
    }

    public RecipeCollection(string n)
    {
        collectionName = n;
        recipes = new List<Recipe>();
    }

    private void Swap(int from, int to)
    {
        Recipe r = recipes[to];
        recipes[to] = recipes[from];
        recipes[from] = r;
    }

    /// <summary>
    /// Merges two recipe collections. The returned collection doesn't use the same List than the 
    /// original collections. It's a new List.
    /// 
    /// </summary>
    /// <param name="with">The collection to merge with.</param>
    /// <returns></returns>
    public RecipeCollection Merge(RecipeCollection with)
    {
        if(collectionName != with.collectionName) return null;

        RecipeCollection mergedCollection = new RecipeCollection(collectionName);

        var withoutOverlappingRecipes = recipes.FindAll(x => !with.recipes.Exists(y => x.craftedItemName == y.craftedItemName));

        mergedCollection.recipes.AddRange(withoutOverlappingRecipes);
        mergedCollection.recipes.AddRange(with.recipes);

        return mergedCollection;
    }

    public RecipeCollection Merge(RecipeCollection with, string name)
    {
        RecipeCollection mergedCollection = new RecipeCollection(name);

        var withoutOverlappingRecipes = recipes.FindAll(x => !with.recipes.Exists(y => x.craftedItemName == y.craftedItemName));

        mergedCollection.recipes.AddRange(withoutOverlappingRecipes);
        mergedCollection.recipes.AddRange(with.recipes);

        return mergedCollection;
    }
}
